/*
 * Entity row keyed by IdAtOdrList that holds IDs, Sta, two integer readings M1/M2 and two stored
 * file paths.
 */
using System.ComponentModel.DataAnnotations;

namespace QRCodeScannerMVC.Models
{
    public class T_Mobile_MilePic
    {
        [Key]
        public int IdAtOdrList { get; set; }
        public int IDs { get; set; }
        public string Sta { get; set; }
        public int M1 { get; set; }
        public int M2 { get; set; }
        public string FilePath1 { get; set; }
        public string FilePath2 { get; set; }
    }
}
