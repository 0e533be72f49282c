/*
 * Holds the rate form model with its validation rules, and a helper that looks up a named site's
 * type through a stored procedure. RateDetails opens a fresh connection on each call, using the
 * DBConnection connection string, and maps each returned row to a Rate that carries only SiteType,
 * leaving the other Rate fields at their defaults.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace ParkingSystem.Models
{
    public class Rate
    {
       
        [Display(Name = "Rate_ID")]
        public int Rate_ID { get; set; }
        public string Duration { get; set; }
        public string Status { get; set; }

        public bool Status1 { get; set; }
        public int Site_ID { get; set; }
        public int VehicesTypes_ID { get; set; }

        /// <summary>
        /// AllowEmptyStrings = false makes an empty or whitespace-only value fail validation, not
        /// just a null one.
        /// </summary>
        [Display(Name = "VehicleType")]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Select Vehicle_Type.")]
        public string Vehicle_Type { get; set; }
        [Display(Name = "SiteName")]

        [Required(AllowEmptyStrings = false, ErrorMessage = "Select Site Name.")]
        public string SiteName { get; set; }
        /// <summary>
        /// Amounts are kept as text. The pattern allows an optional leading minus and at most two
        /// decimals, so "25", "25.5" and "-3.75" pass, while "25.125" and ".5" fail.
        /// </summary>
        [Display(Name = "Amount")]
        [RegularExpression(@"^\-?[0-9]+(?:\.[0-9]{1,2})?$", ErrorMessage = "Enter Your Correct Rate Amount.")]
        [Required(ErrorMessage = "Enter Rate Amount.")]
        public string RateAmounts { get; set; }
        public string SiteType { get; set; }
        public int SiteTypeID { get; set; }
        /// <summary>
        /// Free minutes must be present but are not format-checked, unlike the amount and the night
        /// charge.
        /// </summary>
        [Required(ErrorMessage = "Enter Free Minute.")]
        public string FreeMinute { get; set; }
        [RegularExpression(@"^\-?[0-9]+(?:\.[0-9]{1,2})?$", ErrorMessage = "Enter Your Correct Night Charge.")]
        public string NightCharge { get; set; }
        public string ExtraHourCharges { get; set; }
        
        [Display(Name = "StartTime")]
        public string StartTime { get; set; }
        public string EndTime { get; set; }
    }
    public class RateDetails
    {
        /// <summary>
        /// Read when a RateDetails is constructed; if no DBConnection entry exists, the indexer
        /// yields null and construction throws.
        /// </summary>
        string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();
        Controllers.RateController RC = new Controllers.RateController();
        int i;
        string meassage;

       
        /// <summary>
        /// Returns one Rate per row of SP_GetSiteTypeDetailsByName for the given site name, or an
        /// empty list when nothing matches. Database errors reach the caller.
        /// </summary>
        public List<Rate> SiteTypeByID(string Sitename1)
        {
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                var objSite = new List<Rate>();
                SqlCommand cmd = new SqlCommand("SP_GetSiteTypeDetailsByName", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@SiteName", Sitename1);
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                con.Open();
                sda.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Rate Sitedetail = new Rate()
                    {
                      
                        SiteType = dt.Rows[i]["SiteType"].ToString()
                    };
                    objSite.Add(Sitedetail);
                }
                // The using block also disposes the connection if Open or Fill throws, so this
                // Close matters only on the normal path.
                con.Close();
                return objSite;
            }
        }
    }
}
