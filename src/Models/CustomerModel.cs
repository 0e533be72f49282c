/*
 * Binds the customer entry form through data annotations, which MVC checks during model binding
 * before ModelState counts as valid. The id and name fields without attributes are the ones the
 * lists fill.
 */
using System.ComponentModel.DataAnnotations;

namespace ParkingSystem.Models
{
    /// <summary>
    /// Customer entry form model (AddCustomer), also the row of the vehicle-type, site and rate
    /// lists of CustomerController. InTime holds the "in time-out time" range.
    /// </summary>
    public class CustomerModel
    {
        /// <summary>
        /// VehicesTypes_ID and SiteID are ints, so they read 0 when the form does not post them.
        /// </summary>
        public int VehicesTypes_ID { get; set; }
        [Display(Name = "Vehicle Type")]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Select Vehicle_Type.")]
        public string Vehicle_Type { get; set; }
        public int SiteID { get; set; }
        public string SiteName { get; set; }

        [Display(Name = "Customer Type")]
        [Required(ErrorMessage = "Select Customer Type.")]
        public string CustType { get; set; }
        [Display(Name = "Customer Name")]
        [Required(ErrorMessage = "Enter Customer Name.")]
        public string CustomerName { get; set; }
        /// <summary>
        /// Email is not Required, and EmailAddress passes a null value, so a blank email is
        /// accepted while a malformed one is rejected.
        /// </summary>
        [Display(Name = "Email")]
        [EmailAddress(ErrorMessage = "Invalid Email ID")]
        public string Email { get; set; }
        [Display(Name = "Mobile")]
        [Required(ErrorMessage = "Enter Mobile Number.")]
        [RegularExpression("^([0-9]{10})$", ErrorMessage = "Invalid Mobile Number.")]
        public string MobileNumber { get; set; }
        public string Gender { get; set; }
        public string Address { get; set; }
        [Display(Name = "Vehicle Number")]
        [Required(ErrorMessage = "Enter Vehicle Number.")]
        public string VehicleNumber { get; set; }
        [Display(Name = "Amount")]
        [Required(ErrorMessage = "No rate for this vehicle type.")]
        public string ParkingAmount { get; set; }
        public string RateID { get; set; }
        [Display(Name = "In Time - Out Time")]
        [Required(ErrorMessage = "Enter In Time - Out Time.")]
        public string InTime { get; set; }
        /// <summary>
        /// IsPrepaid is a bool, so an unchecked or absent field binds as false.
        /// </summary>
        public bool IsPrepaid { get; set; }
    }
}
