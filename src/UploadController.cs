/*
 * Serves pages and JSON endpoints for mileage photo records in the T_Mobile_MilePic table, which
 * are listed per person, shown for editing, and updated with uploaded images. The two real upload
 * actions follow the same path: they save a PNG under wwwroot/uploads with a GUID name, load the
 * record by IdAtOdrList, set the start or end image path and reading, and save. The first takes a
 * base64 data URL and redirects to Index. The second takes a multipart file and answers with JSON.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using QRCodeScannerMVC.DBContext;
using QRCodeScannerMVC.Models;

namespace QRCodeScannerMVC.Controllers
{
    public class UploadController : Controller
    {
        /// <summary>
        /// Injected per request; each action reads or changes records through it and commits with
        /// SaveChangesAsync.
        /// </summary>
        private readonly ApplicationDbContext _context;
        public UploadController(ApplicationDbContext context)
        {
            _context = context;
        }
        public async Task<IActionResult> Index(string sortOrder, int PersonID)
        {
            // These values only feed sort links in the view. An empty sortOrder gives "name_desc",
            // and sortOrder "Date" gives "date_desc".
            ViewData["NameSortParm"] = String.IsNullOrEmpty(sortOrder) ? "name_desc" : "";
            ViewData["DateSortParm"] = sortOrder == "Date" ? "date_desc" : "Date";

            // The query ignores sortOrder. It keeps rows with Sta "Y" for the given PersonID and
            // always orders them by IdAtOdrList descending.
            var query = _context.T_Mobile_MilePic
                .Where(s => s.Sta == "Y" && s.IDs == PersonID)
                .OrderByDescending(s => s.IdAtOdrList);

            // AsNoTracking suits this path because the list is only rendered and never saved.
            var profilePictures = await query.AsNoTracking().ToListAsync();
            return View(profilePictures);
        }

        public IActionResult Edit(int? id , string names)
        {
            // Retrieve the profile picture with the specified ID
            if (id == null || id == 0)
            {
                return NotFound();
            }
            // Find looks up by primary key and can return a tracked entity without a database
            // round trip.
            var profilePicture = _context.T_Mobile_MilePic.Find(id);
            if (profilePicture == null)
            {
                return NotFound();
            }

            ViewBag.IDs = profilePicture.IDs;
            ViewBag.IdAtOdrList = profilePicture.IdAtOdrList;
            ViewBag.names = names;
            // The "~" prefix makes the stored "/uploads/..." path app-relative, so the view can
            // resolve it.
            ViewBag.path1 = "~" + profilePicture.FilePath1;
            ViewBag.path2 = "~" + profilePicture.FilePath2;
            return View(profilePicture);
        }

        public ActionResult UploadProfilePicture1()
        {
            // success is fixed to true, so this GET always returns the success message.
            bool success = true;
            string message = success ? "Upload successful" : "Upload failed";

            Response.ContentType = "application/json";
            return Json(new { success = success, message = message });
        }

        // POST: ฟังก์ชั่นสำหรับการอัพโหลดภาพ
        [HttpPost]
        public JsonResult UploadProfilePicture2() 
        {
            try
            {
                bool success = true;
                string message = success ? "Upload successful" : "Upload failed";

                return Json(new { success = success, message = message });
            }
            catch (Exception ex)
            {
                return Json(new { success = false, message = ex.Message });
            }

        }

        [HttpPost]
        public async Task<IActionResult> UploadProfilePicture(int? IdAtOdrList, string imageData,int M1,int M2, string Sta)
        {
            // ตรวจสอบว่ามีรูปภาพที่ถูกอัปโหลดขึ้นมา หรือไม่
            string fileName = "";
            string filePath = "";
            if (!string.IsNullOrEmpty(imageData))
            {
                // Expects a data URL such as "data:image/png;base64,...". Index 1 is the payload
                // after the first comma. Input without a comma throws here, outside the try block.
                string base64Data = imageData.Split(',')[1];
                byte[] bytes = Convert.FromBase64String(base64Data);
                // A GUID name keeps concurrent uploads from overwriting each other. The bytes are
                // saved with a .png extension whatever their real format.
                fileName = Guid.NewGuid().ToString() + ".png";
                filePath = Path.Combine("wwwroot", "uploads", fileName);
                await System.IO.File.WriteAllBytesAsync(filePath, bytes);
                ViewBag.Message = "อัปโหลดไฟล์เรียบร้อยแล้ว";
                ViewBag.Path = fileName;
            }
            else
            {
                ViewBag.Message = "กรุณาถ่ายภาพก่อนทำการอัปโหลด";
                ViewBag.Path = null;
            }
            // With no image, fileName stays empty, so this becomes exactly "/uploads/". The checks
            // below use that value to leave the stored path unchanged.
            var filePath1 = "/uploads/" + fileName;

            try
            {
                // A null IdAtOdrList makes .Value throw, and the catch turns that into a JSON
                // error. If no row matches, nothing is updated and PersonID falls back to 0.
                var profilePicture = await _context.T_Mobile_MilePic.FindAsync(IdAtOdrList.Value);
                int PersonID = profilePicture?.IDs ?? 0;
                if (profilePicture != null)
                {
                    // "Start" writes the first image path and M1. Any other value writes the
                    // second path and M2.
                    if (Sta == "Start")
                    {                       
                        // The reading is still updated when no photo was sent. Only the path
                        // assignment is skipped.
                        if (filePath1 != "/uploads/")
                        {
                            profilePicture.FilePath1 = filePath1;
                        }
                        profilePicture.M1 = M1;
                    }
                    else
                    {
                        if (filePath1 != "/uploads/")
                        {
                            profilePicture.FilePath2 = filePath1;
                        }
                        profilePicture.M2 = M2;
                    }
                    profilePicture.IdAtOdrList = IdAtOdrList.Value;
                    _context.T_Mobile_MilePic.Update(profilePicture);
                }
                await _context.SaveChangesAsync();

                TempData["SuccessMessage"] = "Profile picture uploaded successfully";

                // Returns the user to the list filtered by the record's owner. If no record was
                // found, that list is for PersonID 0.
                return RedirectToAction("Index", "Upload", new { PersonID = PersonID });
            }
            catch (Exception ex)
            {
                return Json(new { success = false, message = "Error uploading profile picture: " + ex.Message });
            }
        }


        // POST: ฟังก์ชั่นสำหรับการอัพโหลดภาพ
        [HttpPost]
        public async Task<IActionResult> UploadProfilePicture1(int? IdAtOdrList, IFormFile picture,int M1, int M2, string name)
        {
            // ตรวจสอบว่ามีไฟล์ถูกส่งมา หรือไม่
            if (picture == null || picture.Length == 0)
            {
                return Json(new { success = false, message = "No file uploaded." });
            }
            // 1536000 bytes is 1500 × 1024, so files over 1500 KiB are refused before anything is
            // written.
            if (picture.Length > 1536000)
            {
                return Json(new { success = false, message = "File size exceeds the limit." });
            }

            // สร้างชื่อไฟล์และ path สำหรับบันทึก
            var fileName = Guid.NewGuid().ToString() + ".png";
            var filePath1 = "/uploads/" + fileName;
            var filePath = Path.Combine("wwwroot", "uploads", fileName);
            // Creates wwwroot/uploads if it is missing, so the FileStream below can open the path.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            try
            {
                // The file is written before the record is looked up, so a missing record still
                // leaves the file on disk.
                using (var stream = new FileStream(filePath, FileMode.Create))
                {
                    await picture.CopyToAsync(stream);
                }
                var profilePicture = await _context.T_Mobile_MilePic.FindAsync(IdAtOdrList.Value);
                if (profilePicture != null)
                {
                    // Unlike the base64 action, a path always exists here, so the path and the
                    // reading are set together.
                    if (name == "Start")
                    {
                        profilePicture.FilePath1 = filePath1;
                        profilePicture.M1 = M1;
                    }
                    else
                    {
                        profilePicture.FilePath2 = filePath1;
                        profilePicture.M2 = M2;
                    }
                    profilePicture.IdAtOdrList = IdAtOdrList.Value;
                    _context.T_Mobile_MilePic.Update(profilePicture);
                }
                await _context.SaveChangesAsync();

                return Json(new { success = true, message = "Profile picture uploaded successfully" });
            }
            catch (Exception ex)
            {
                return Json(new { success = false, message = "Error uploading profile picture: " + ex.Message });
            }
        }

    }
}
