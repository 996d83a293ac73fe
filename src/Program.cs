using Microsoft.AspNetCore.Http.Features;
using Microsoft.EntityFrameworkCore;
using QRCodeScannerMVC.DBContext;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllersWithViews();
// the Edit form posts the camera photo as one data URL field, larger than the default form value limit
builder.Services.Configure<FormOptions>(options => options.ValueLengthLimit = int.MaxValue);
builder.Services.AddDbContext<ApplicationDbContext>(options =>
    options.UseSqlite(builder.Configuration.GetConnectionString("DefaultConnection")));

var app = builder.Build();
using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Database.EnsureCreated();
}
app.UseStaticFiles();
app.MapControllerRoute("default", "{controller=Upload}/{action=Index}/{id?}");
app.Run();
