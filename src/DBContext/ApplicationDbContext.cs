/*
 * Entity Framework Core context whose single table set exposes T_Mobile_MilePic rows for querying
 * and saving.
 */
using Microsoft.EntityFrameworkCore;
using QRCodeScannerMVC.Models;

namespace QRCodeScannerMVC.DBContext
{
    public class ApplicationDbContext : DbContext
    {
        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options) { }

        public DbSet<T_Mobile_MilePic> T_Mobile_MilePic { get; set; }
    }
}
