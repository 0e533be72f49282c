/*
 * Binds the user form and the rows built from user, site and device data. Validation requires the
 * name, a well-formed email, a ten-digit mobile number and a designation; every other field is
 * optional.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ParkingSystem.Models
{
    /// <summary>
    /// User form model; also the rows of the user lists and the site/device choices of a user
    /// (EmpSite*, EmpDevice*, ID and Name).
    /// </summary>
    public class EmployeeModel
    {
        [Display(Name = "User_ID")]
        public int User_ID { get; set; }

        [Required(ErrorMessage = "Enter User Name.")]
        [Display(Name = "User Name")]
        public string User_Name { get; set; }

        [Required(ErrorMessage = "Enter Email.")]
        [EmailAddress(ErrorMessage = "Invalid Email.")]
        [Display(Name = "Email")]
        public string Email_Id { get; set; }

        [Required(ErrorMessage = "Enter Mobile Number.")]
        [RegularExpression("^([0-9]{10})$", ErrorMessage = "Invalid Mobile Number.")]
        [Display(Name = "Mobile Number")]
        public string Mobile_No { get; set; }

        public string Address { get; set; }
        public string Description { get; set; }

        [Required(ErrorMessage = "Select Designation.")]
        public string Designation { get; set; }

        [Display(Name = "Verification Document")]
        public string Document { get; set; }
        public string Gender { get; set; }

        /// <summary>
        /// The birth date exists twice: as the text Emp_Birth_Date and as DOB. DOB is a
        /// non-nullable DateTime, so an unset one reads as DateTime.MinValue (0001-01-01).
        /// </summary>
        [Display(Name = "Birth Date")]
        public string Emp_Birth_Date { get; set; }
        public DateTime DOB { get; set; }

        public string Status { get; set; }
        /// <summary>
        /// Status (text) and Status1 (flag) are separate, and nothing here ties one to the other.
        /// </summary>
        public bool Status1 { get; set; }

        /// <summary>
        /// The site and device ids are strings here, unlike the int User_ID.
        /// </summary>
        public string EmpSiteID { get; set; }
        public string EmpSiteName { get; set; }
        public string EmpDeviceID { get; set; }
        public string EmpDeviceNumber { get; set; }
        public string DeviceIMI { get; set; }

        public string ID { get; set; }
        public string Name { get; set; }
    }
}
