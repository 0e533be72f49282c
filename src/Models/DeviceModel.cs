/*
 * Binds the device form and its list rows. Required covers DeviceName, ModelName, SerialNumber,
 * Device_IMEI and the site choice. MobileNumber is checked only by its ten-digit pattern, and a
 * RegularExpression check passes an empty value, so a blank number is accepted.
 */
using System.ComponentModel.DataAnnotations;

namespace ParkingSystem.Models
{
    /// <summary>
    /// Device form model and list rows. SiteName is the form's site choice; Site_Name is the site
    /// shown in the list rows.
    /// </summary>
    public class DeviceModel
    {
        [Display(Name = "Device_ID")]
        public int Device_ID { get; set; }

        [Required(ErrorMessage = "Enter Device Name.")]
        [Display(Name = "Device Name")]
        public string DeviceName { get; set; }
        [Required(ErrorMessage = "Enter Model Name.")]
        [Display(Name = "Model Name")]
        public string ModelName { get; set; }
        [Required(ErrorMessage = "Enter Serial Number.")]
        [Display(Name = "Serial Number")]
        public string SerialNumber { get; set; }
        [Display(Name = "Unique Identification No")]
        public string UniqueIdentificationNo { get; set; }
        [Display(Name = "Company Name")]
        public string Companyname { get; set; }
        [Required(ErrorMessage = "Enter Device IMEI.")]
        [Display(Name = "Device IMEI")]
        public string Device_IMEI { get; set; }
        [RegularExpression("^([0-9]{10})$", ErrorMessage = "Invalid Mobile Number.")]
        [Display(Name = "Mobile Number")]
        public string MobileNumber { get; set; }
        [Display(Name = "SIM1 Number")]
        public string SIM1number { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Site_ID is an int and reads 0 when unset.
        /// </summary>
        public int Site_ID { get; set; }
        [Required(ErrorMessage = "Select Site.")]
        public string SiteName { get; set; }
        public string Site_Name { get; set; }

        public string Status { get; set; }
        /// <summary>
        /// Status (text) and Status1 (flag) are independent properties, and nothing here keeps them
        /// in step.
        /// </summary>
        public bool Status1 { get; set; }
    }
}
