using System.ComponentModel.DataAnnotations;

namespace ParkingSystem.Models
{
    /// <summary>
    /// Sign-in form; also one allocated site of the signed-in user (SiteID, SiteName).
    /// </summary>
    public class UserLogInModel
    {
        [Required(ErrorMessage = "Enter Sign In Email")]
        [Display(Name = "Email")]
        [EmailAddress]
        public string Email { get; set; }

        [Required(ErrorMessage = "Enter Password")]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        public int SiteID { get; set; }
        public string SiteName { get; set; }
    }
}
