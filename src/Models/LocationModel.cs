/*
 * Shared view model for the state, district, city and area screens. State, district and city each
 * carry a required name, an id, and a status kept in two forms. LocationState and LocationDistrict
 * fill the text form with Convert.ToString and the bool form, in the properties ending in 1, with
 * Convert.ToBoolean.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ParkingSystem.Models
{
    public class LocationModel
    {
        //State
        [Display(Name = "State")]
        [Required(ErrorMessage = "Enter State Name.",AllowEmptyStrings = false)]
        public string State_Name { get; set; }
        [Display(Name = "ID")]
        public int State_ID { get; set; }
        public string State_Status { get; set; }
        public bool State_Status1 { get; set; }

        
        //District
        [Display(Name = "District")]
        [Required(ErrorMessage = "Enter District Name.", AllowEmptyStrings = false)]
        public string District_Name { get; set; }
        [Display(Name = "ID")]
        public int District_ID { get; set; }
        public string District_Status { get; set; }
        public bool District_Status1 { get; set; }
       

        //City
        [Display(Name = "City")]
        [Required(ErrorMessage = "Enter City Name.", AllowEmptyStrings = false)]
        public string City_Name { get; set; }
        [Display(Name = "ID")]
        public int City_ID { get; set; }   
        public string City_Status { get; set; }
        public bool City_Status1 { get; set; }
        //Area
        [Display(Name = "ID")]
        public int Area_ID { get; set; }
        /// <summary>
        /// Location and Address describe an area, identified by Area_ID. The plain Status and
        /// Status1 follow the same text-and-bool pairing as the other levels.
        /// </summary>
        public string Location { get; set; }
        public string Address { get; set; }

        public string Status { get; set; }
        public bool Status1 { get; set; }





    }
}
