/*
 * View model for one inventory product. Name, model, company and quantity are required when a form
 * is posted; stock, on-field, scrap, total, date and status are unchecked strings. SiteName and
 * Site_ID hold the figures for one site.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ParkingSystem.Models
{
    public class InventoryModel
    {
        [Display(Name = "ID")]
        public int Inve_ID { get; set; }
        [Required(ErrorMessage = "Enter Inventory Product Name.")]
        [Display(Name = "InventoryName")]
        public string InventoryName { get; set; }
        [Required(ErrorMessage = "Enter Product Model Name.")]
        [Display(Name = "Model_Name")]
        public string ModelName { get; set; }
        [Required(ErrorMessage = "Enter Product Company name.")]
        public string Companyname { get; set; }
        /// <summary>
        /// Quantity is a string, so Required checks only that some text is present, not that it is
        /// a number.
        /// </summary>
        [Required(ErrorMessage = "Enter Product Quantity.")]
        public string Quantity { get; set; }
        public string Instock { get; set; }
        public string Onfield { get; set; }

        public string Date { get; set; }

        public string Total { get; set; }

        public string Scrap { get; set; }
        public string Status { get; set; }        
        public bool Status1 { get; set; }

        //Site Wise
        public string SiteName { get; set; }
        public int Site_ID { get; set; }

        public string Description { get; set; }
    }
}
