/*
 * Form model for a tax entry with its name, amount and active status.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ParkingSystem.Models
{
    public class TaxModel
    {
        [Display(Name = "Tax_ID")]
        public int Tax_ID{ get; set; }

        [Required(ErrorMessage = "Enter Tax_Name AND Cess.")]
        public string Tax_Name { get; set; }
        /// <summary>
        /// Allows up to eight whole digits and an optional one to four decimals: "18" and "18.0000"
        /// pass, while "123456789" fails.
        /// </summary>
        [Required(ErrorMessage = "Enter Tax Amount.")]
        [RegularExpression(@"^\d{0,8}(\.\d{1,4})?$",ErrorMessage = "Enter Your Correct Tax Amount.")]
        public string Amount { get; set; }
        public string Status { get; set; }
        public bool Status1 { get; set; }
        public string Description { get; set; }
    }
}
