/*
 * Form model for a vehicle type. Only the type name is required, and status is kept both as text
 * and as a flag.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ParkingSystem.Models
{
    public class VehicleType
    {
       
        [Display(Name = "VehicleType_ID")]
        public int VehicleType_ID { get; set; }
        [Required(ErrorMessage = "Enter Vehicles_Type.")]
        public string Vehicles_Type { get; set; }
        public string Status { get; set; }
        public bool Status1 { get; set; }
        public string Description { get; set; }
    }
}
