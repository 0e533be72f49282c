/*
 * View model for distributing inventory to sites and recording scrap. It carries stock figures,
 * the chosen site and device, and the amount to distribute, with data-annotation rules that MVC
 * model validation checks when a form is posted. Stock counts such as Quantity, Instock and
 * Onfield are strings, while the distributed amount DistriQuanty is an int.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;

namespace ParkingSystem.Models
{
    public class DistributionModel
    {
        [Display(Name = "ID")]
        public int Distribution_ID { get; set; }
        public int InvID { get; set; }
        
        /// <summary>
        /// A Required string fails validation on null, empty or whitespace-only input and shows its
        /// ErrorMessage. The Display name sets the label text that the HTML helpers render.
        /// </summary>
        [Required(ErrorMessage = "Enter Product Name.")]
        [Display(Name = "Inventory_Name")]
        public string InventoryName { get; set; }
        [Required(ErrorMessage = "Enter Product Model Name.")]
        [Display(Name = "Model_Name")]
        public string ModelName { get; set; }
        [Required(ErrorMessage = "Enter Product Company name.")]
        public string Companyname { get; set; }
        [Required(ErrorMessage = "Enter Product Quantity.")]
        public string Quantity { get; set; }
        
        public string Instock { get; set; }
        [Display(Name = "Distributed")]
        public string SiteQuantity { get; set; }
        public string Onfield { get; set; }
        [Display(Name = "Distributedate")]
        public string Date { get; set; }

        public string Total { get; set; }

        public string Scrap { get; set; }
        /// <summary>
        /// ReasonScrap is required on every validated post, not only when Scrap has a value,
        /// because the attribute has no condition.
        /// </summary>
        [Required(ErrorMessage = "Enter Reason Scrap",AllowEmptyStrings = false)]
        [Display(Name = "Reason_Scrap")]
        public string ReasonScrap { get; set; }

        [Required(ErrorMessage = "Select Site Name.",AllowEmptyStrings = false)]
        [Display(Name = "Site_Name")]
        public string  SiteName { get; set; }
        public int SiteID { get; set; }

        [Required(ErrorMessage = "Enter Distribute No.of.Product.",AllowEmptyStrings = false)]
        [Display(Name = "No.of.Product")]
        public int DistriQuanty { get; set; }
        public string Status { get; set; }
        public bool Status1 { get; set; }


        //Distribute list
        public SelectList DistributetList { get; set; }
        
        public string Description { get; set; }
        public int DeviceID { get; set; }
        [Display(Name = "Device_Number")]
        public string DeviceNumber { get; set; }
        [Display(Name = "Device_Name")]
        public string DeviceName { get; set; }
        /// <summary>
        /// Holds the items for the device drop-down that sets DeviceID and DeviceNumber.
        /// DistributetList above is a SelectList bound in the same way.
        /// </summary>
        public List<SelectListItem> devicelist { get; set; }
    }
}
