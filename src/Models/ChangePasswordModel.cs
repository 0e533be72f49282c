/*
 * Binds the change-password form. Validation requires only OldPassword and ConfirmPassword, and
 * UserID, UserName and Email carry no attributes, so whoever fills them must set them.
 */
using System.ComponentModel.DataAnnotations;

namespace ParkingSystem.Models
{
    /// <summary>
    /// Change-password form of the signed-in user; ConfirmPassword is the value saved.
    /// </summary>
    public class ChangePasswordModel
    {
        public int UserID { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }

        [Required(ErrorMessage = "Enter Old Password")]
        [DataType(DataType.Password)]
        [Display(Name = "Old Password")]
        public string OldPassword { get; set; }

        [Required(ErrorMessage = "Enter Confirm Password")]
        [DataType(DataType.Password)]
        [Display(Name = "Confirm Password")]
        public string ConfirmPassword { get; set; }
    }
}
