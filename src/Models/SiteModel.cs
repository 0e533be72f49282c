/*
 * Form model for creating and editing a parking site, with validation for the contact number, the
 * GST number and other required details, plus site counts kept as text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ParkingSystem.Models
{
    public class SiteModel
    {
        [Display(Name = "Site_ID")]
        public int Site_ID { get; set; }

        [Required(ErrorMessage = "Enter Site Name.")]
        public string Site_Name { get; set; }
        [Required(ErrorMessage = "Enter Site Type.")]
        public string Site_Type { get; set; }
        public bool Site_Typebit { get; set; }

        /// <summary>
        /// Must be exactly ten digits, such as "9876543210"; MaxLength(10) adds no limit beyond the
        /// pattern.
        /// </summary>
        [Required(ErrorMessage = "Enter Site Contact Number.")]
        [MaxLength(10)]
        [Display(Name = "Contact")]
        [RegularExpression("^([0-9]{10})$", ErrorMessage = "Invalid Contact Number.")]
        public string SiteContactNumber { get; set; }
        [Display(Name = "Start_Date")]
        [Required(ErrorMessage = "Enter Site Start Date.")]
        [DisplayFormat(DataFormatString = "{0:dd-MMM-yyyy}", ApplyFormatInEditMode = true)]
        public string StartDate { get; set; }
        [Display(Name = "End_Date")]
        public string EndDate { get; set; }

        public string Status { get; set; }
        public bool Status1 { get; set; }

        [Required(ErrorMessage = "Enter Site Address.")]
        public string Address { get; set; }

        /// <summary>
        /// Pattern for a 15-character GST number: two digits, five capital letters, four digits,
        /// one capital letter, one character from 1-9 or A-Z, a literal Z, then one digit or
        /// capital letter.
        /// </summary>
        [Display(Name = "GST_Number")]
        [Required(ErrorMessage = "Enter GST Number.")]
        [RegularExpression(@"^[0-9]{2}[A-Z]{5}[0-9]{4}[A-Z]{1}[1-9A-Z]{1}Z[0-9A-Z]{1}$", ErrorMessage = "Invalid GST Number.")]
        public string GSTNumber { get; set; }
        public string Description { get; set; }


        
        public string TotalCountSite { get; set; }

        
        public string ActiveCountSite { get; set; }

        
        public string InActiveCountSite { get; set; }
    }
}
