/*
 * Integration tests that drive the Upload endpoints through an in-process test server. Each test
 * seeds rows through scoped database contexts and then checks the rendered HTML, redirects, saved
 * readings and the files written under wwwroot/uploads. xUnit builds a new class instance for
 * every test, so each test gets its own empty database file.
 */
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
            // A new GUID-named file per instance keeps seeded keys such as 101 from clashing
            // between tests.
            var db = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            _factory = factory.WithWebHostBuilder(b => b.UseSetting("ConnectionStrings:DefaultConnection", "Data Source=" + db));
            // Redirects are not followed, so a test can read the 302 status and its Location
            // header directly.
            _client = _factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            // The path is relative to the working directory, and the tests read uploaded files
            // back from that same relative path.
            Directory.CreateDirectory(Path.Combine("wwwroot", "uploads"));
        }

        /// <summary>
        /// Each call opens and disposes its own scope and context, so no tracked entities carry
        /// over to later calls; SaveChanges runs after reads as well.
        /// </summary>
        private T Db<T>(Func<ApplicationDbContext, T> use)
        {
            using var scope = _factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var result = use(context);
            context.SaveChanges();
            return result;
        }

        /// <summary>
        /// The dummy return of 0 only satisfies the Func&lt;ApplicationDbContext, T&gt; shape of
        /// Db.
        /// </summary>
        private void Add(params T_Mobile_MilePic[] rows) => Db(c => { c.AddRange(rows); return 0; });
        /// <summary>
        /// AsNoTracking reads the current stored values, and Single throws if the id is absent.
        /// </summary>
        private T_Mobile_MilePic Row(int id) => Db(c => c.T_Mobile_MilePic.AsNoTracking().Single(r => r.IdAtOdrList == id));

        [Fact]
        public async Task Index_lists_the_persons_active_rows_highest_first()
        {
            // Person 7 has 101 and 103 with Sta "Y" and 102 with "N"; 104 belongs to person 8.
            // Only 103 then 101 should be listed.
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
            // Both id 0 and an id with no row, 299, are expected to return 404.
            Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync("/Upload/Edit/0")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync("/Upload/Edit/299")).StatusCode);
        }

        [Fact]
        public async Task UploadProfilePicture_stores_photo_and_reading()
        {
            Add(new T_Mobile_MilePic { IdAtOdrList = 301, IDs = 11, Sta = "Y", FilePath2 = "/uploads/old.png" });
            // 3,500,000 bytes become 4,666,668 base64 characters. This is well over the 1,536,001
            // bytes the file endpoint refuses below, yet it must succeed.
            var bytes = new byte[3500000]; // a camera photo
            bytes[0] = 137;
            var start = await _client.PostAsync("/Upload/UploadProfilePicture", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["IdAtOdrList"] = "301", ["Sta"] = "Start", ["M1"] = "1500",
                ["imageData"] = "data:image/png;base64," + Convert.ToBase64String(bytes),
            }));
            Assert.Equal(HttpStatusCode.Redirect, start.StatusCode);
            // The redirect is expected to carry the row's IDs value, 11, as PersonID.
            Assert.Contains("PersonID=11", start.Headers.Location!.ToString());
            var row = Row(301);
            Assert.Equal(1500, row.M1);
            // The stored path begins with '/', so it is trimmed before being joined under wwwroot.
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine("wwwroot", row.FilePath1.TrimStart('/'))));

            // An "End" post with no imageData is expected to update M2 only and keep the existing
            // FilePath2.
            await _client.PostAsync("/Upload/UploadProfilePicture", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["IdAtOdrList"] = "301", ["Sta"] = "End", ["M2"] = "1620",
            }));
            row = Row(301);
            Assert.Equal(1620, row.M2);
            Assert.Equal("/uploads/old.png", row.FilePath2);
        }

        [Fact]
        public async Task UploadProfilePicture1_stores_file_or_refuses()
        {
            Add(new T_Mobile_MilePic { IdAtOdrList = 401, IDs = 12, Sta = "Y" });
            // Every post targets row 401 with M2 900 and name "End"; a null file leaves out the
            // picture part.
            async Task<string> Post(byte[] file)
            {
                var form = new MultipartFormDataContent { { new StringContent("401"), "IdAtOdrList" }, { new StringContent("900"), "M2" }, { new StringContent("End"), "name" } };
                if (file != null) form.Add(new ByteArrayContent(file), "picture", "photo.png");
                return await (await _client.PostAsync("/Upload/UploadProfilePicture1", form)).Content.ReadAsStringAsync();
            }
            Assert.Contains("No file uploaded.", await Post(null));
            // 1500 × 1024 + 1 bytes is expected to be refused as too large.
            Assert.Contains("File size exceeds the limit.", await Post(new byte[1536001]));
            Assert.Contains("\"success\":true", await Post(new byte[] { 1, 2, 3 }));
            var row = Row(401);
            Assert.Equal(900, row.M2);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine("wwwroot", row.FilePath2.TrimStart('/'))));
        }
    }
}
