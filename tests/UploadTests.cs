using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using QRCodeScannerMVC.DBContext;
using QRCodeScannerMVC.Models;
using Xunit;

namespace QRCodeScannerMVC.Tests
{
    public class UploadTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> _factory;
        private readonly HttpClient _client;

        public UploadTests(WebApplicationFactory<Program> factory)
        {
            var db = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            _factory = factory.WithWebHostBuilder(b => b.UseSetting("ConnectionStrings:DefaultConnection", "Data Source=" + db));
            _client = _factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            Directory.CreateDirectory(Path.Combine("wwwroot", "uploads"));
        }

        private T Db<T>(Func<ApplicationDbContext, T> use)
        {
            using var scope = _factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var result = use(context);
            context.SaveChanges();
            return result;
        }

        private void Add(params T_Mobile_MilePic[] rows) => Db(c => { c.AddRange(rows); return 0; });
        private T_Mobile_MilePic Row(int id) => Db(c => c.T_Mobile_MilePic.AsNoTracking().Single(r => r.IdAtOdrList == id));

        [Fact]
        public async Task Index_lists_the_persons_active_rows_highest_first()
        {
            Add(new() { IdAtOdrList = 101, IDs = 7, Sta = "Y" }, new() { IdAtOdrList = 102, IDs = 7, Sta = "N" },
                new() { IdAtOdrList = 103, IDs = 7, Sta = "Y" }, new() { IdAtOdrList = 104, IDs = 8, Sta = "Y" });
            var html = await _client.GetStringAsync("/Upload/Index?PersonID=7");
            Assert.True(html.IndexOf("<td>103</td>") < html.IndexOf("<td>101</td>"));
            Assert.DoesNotContain("<td>102</td>", html);
            Assert.DoesNotContain("<td>104</td>", html);
            Assert.Contains("/Upload/Edit/101?names=End", html);
        }

        [Fact]
        public async Task Edit_shows_the_record_or_answers_404()
        {
            Add(new T_Mobile_MilePic { IdAtOdrList = 201, IDs = 9, Sta = "Y", M1 = 4321, FilePath1 = "/uploads/a.png" });
            var html = await _client.GetStringAsync("/Upload/Edit/201?names=Start");
            Assert.Contains("M1 4321", html);
            Assert.Contains("src=\"/uploads/a.png\"", html);
            Assert.Contains("name=\"M1\"", html);
            Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync("/Upload/Edit/0")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync("/Upload/Edit/299")).StatusCode);
        }
    }
}
