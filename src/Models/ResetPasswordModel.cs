/*
 * Binds the reset form. Every field but UserID is required, and Compare fails ConfirmPassword
 * unless it equals Password exactly, so "Abc1" against "abc1" is rejected.
 */
using System.ComponentModel.DataAnnotations;

namespace ParkingSystem.Models
{
    /// <summary>
    /// Reset form: the e-mailed code and the new password.
    /// </summary>
    public class ResetPasswordModel
    {
        [Required(ErrorMessage = "Enter Email")]
        [EmailAddress]
        public string Email { get; set; }
        public int UserID { get; set; }

        [Required(ErrorMessage = "Enter Code")]
        public string Code { get; set; }

        [Required(ErrorMessage = "Enter Password")]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        [Required(ErrorMessage = "Enter Confirm Password")]
        [DataType(DataType.Password)]
        [Display(Name = "Confirm Password")]
        [Compare("Password", ErrorMessage = "Password and Confirm Password do not match.")]
        public string ConfirmPassword { get; set; }
    }
}
