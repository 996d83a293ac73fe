using Microsoft.EntityFrameworkCore;
using QRCodeScannerMVC.DBContext;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllersWithViews();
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
