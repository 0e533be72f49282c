/*
 * Form model for a forgotten-password request: the sign-in email must be present and well-formed,
 * while user name and designation carry no validation.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ParkingSystem.Models
{
        public class ForgetPsswordModel
        {
            [Required(ErrorMessage = "Enter Sign In Email")]
            [Display(Name ="Email")]
            [EmailAddress]
            public string Email { get; set; }
            public string UserName { get; set; }

            public string Designation { get; set; }

        }

    }
