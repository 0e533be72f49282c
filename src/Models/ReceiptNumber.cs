/*
 * Models receipt-number initials per site and their create, read, update and delete operations,
 * plus a vehicle in/out receipt form model. ReceiptInserstion runs one stored procedure per
 * method, on a connection opened inside a using block. The write methods pass the acting user,
 * their site and their designation along with the record, and report the outcome as a fixed
 * message string. That message goes through the instance fields i and meassage, and each write
 * sets both before returning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace ParkingSystem.Models
{
    /// <summary>
    /// One receipt-initial record: ReceiptNumbers holds the initial text, and Status and Status1
    /// carry the same database column as text and as a flag.
    /// </summary>
    public class ReceiptNumber
    {
        [Display(Name = "ID")]
        public int ReceiptNo_ID { get; set; }
       
        [Display(Name = "Receipt_Initial")]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Enter Receipt Number Initial.")]
        public string ReceiptNumbers { get; set; }
        public string Status { get; set; }
        public bool Status1 { get; set; }


        public int Site_ID { get; set; }
        [Display(Name = "Site_Name")]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Select Site Name.")]
        public string SiteName { get; set; }
    }
    public class ReceiptInserstion
    {

        /// <summary>
        /// Read at construction, so a missing DBConnection entry makes new ReceiptInserstion()
        /// throw.
        /// </summary>
        string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();
        int i;
        string meassage;
        /// <summary>
        /// Lists every site as a Site_ID and Site_Name pair and leaves the other fields at their
        /// defaults; an empty result gives an empty list.
        /// </summary>
        public List<ReceiptNumber> BindSiteDetails()
        {
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                var objSite = new List<ReceiptNumber>();
                SqlCommand cmd = new SqlCommand("SP_GetSiteName", con);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                con.Open();
                sda.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ReceiptNumber Sitedetail = new ReceiptNumber()
                    {
                        Site_ID = Convert.ToInt32(dt.Rows[i]["Site_ID"]),
                        SiteName = dt.Rows[i]["Site_Name"].ToString(),
                    };
                    objSite.Add(Sitedetail);
                }
                con.Close();
                return objSite;
            }
        }
        /// <summary>
        /// Maps every row that SP_GetReceiptIntialDetailsByID returns for ID into a ReceiptNumber;
        /// no rows gives an empty list.
        /// </summary>
        public List<ReceiptNumber> GetDetailsByID(int ID)
        {
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                var ObjList1 = new List<ReceiptNumber>();
                SqlCommand cmd = new SqlCommand("SP_GetReceiptIntialDetailsByID", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@ReceiptID", ID);
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                con.Open();
                sda.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ReceiptNumber RView1 = new ReceiptNumber();
                    {
                        RView1.ReceiptNo_ID = Convert.ToInt32(dt.Rows[i]["ID"]);
                        RView1.ReceiptNumbers = Convert.ToString(dt.Rows[i]["ReceiptInitial"]);
                        RView1.SiteName = Convert.ToString(dt.Rows[i]["SiteName"]);
                        // Convert.ToBoolean throws InvalidCastException on a NULL Status, which
                        // aborts the whole load; a bit column or a numeric 1 or 0 converts
                        // normally.
                        RView1.Status1 = Convert.ToBoolean(dt.Rows[i]["Status"]);
                        RView1.Status = Convert.ToString(dt.Rows[i]["Status"]);
                        
                    }
                    ObjList1.Add(RView1);
                }
                con.Close();
                return ObjList1;
            }
        }

        /// <summary>
        /// Inserts a receipt initial for the chosen site. Username, Sitename and Designation
        /// describe the acting user and are passed to the procedure alongside the record.
        /// </summary>
        public string AddDetails(ReceiptNumber ReceptNo, string Username, string Sitename, string Designation)
        {
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                              
                    con.Open();
                    SqlCommand cmd = new SqlCommand("SP_SaveReceiptInitalDetails", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ReceiptInitial", ReceptNo.ReceiptNumbers);  
                    cmd.Parameters.AddWithValue("@SiteName ", ReceptNo.SiteName);
                    cmd.Parameters.AddWithValue("@CreatedBy", Username);
                    cmd.Parameters.AddWithValue("@SSitename", Sitename);
                    cmd.Parameters.AddWithValue("@Designation", Designation);

                    // The success text is chosen only when ExecuteNonQuery returns a negative
                    // value, which is -1 when the procedure suppresses its row counts; any count
                    // of zero or more selects the "Not" message. Exceptions from Open or from the
                    // procedure are not caught and reach the caller.
                    i = cmd.ExecuteNonQuery();

                    if (i < 0)
                        meassage = "Receipt Initial Details Save Successfully";
                    else
                        meassage = "Receipt Initial Details Not Save Successfully";
                
            }
            return meassage;
        }

        /// <summary>
        /// Updates the record identified by ReceptNo.ReceiptNo_ID with its initial and site name
        /// and records UserName as the updater. The message follows the same negative-count rule as
        /// AddDetails.
        /// </summary>
        public string UpdateDetails(ReceiptNumber ReceptNo, string UserName, string Sitename, string Designation)
        {
            using (SqlConnection conn = new SqlConnection(strconnect))
            {
              
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("SP_UpdateReceiptNumDetails", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Receipt_ID", ReceptNo.ReceiptNo_ID);
                    cmd.Parameters.AddWithValue("@ReceiptInitial", ReceptNo.ReceiptNumbers);
                    cmd.Parameters.AddWithValue("@SiteName", ReceptNo.SiteName);
                    cmd.Parameters.AddWithValue("@SSitename", Sitename);
                    cmd.Parameters.AddWithValue("@Designation", Designation);
                    cmd.Parameters.AddWithValue("@updateby", UserName);
                    i = cmd.ExecuteNonQuery();
                    if (i < 0)
                        meassage = "Receipt Initial Details Update Successfully";
                    else
                        meassage = "Receipt Initial Details Not Update Successfully";
              
            }
            return meassage;
        }

        /// <summary>
        /// Deletes the record with the given ID and passes the acting user's name, site and
        /// designation. The outcome message uses the same negative-count rule.
        /// </summary>
        public string DeleteDetails(int ID, string UserName, string Sitename, string Designation)
        {
            using (SqlConnection conn = new SqlConnection(strconnect))
            {
               
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("SP_DeleteReceiptInitialDetails", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Recept_ID", ID);
                    cmd.Parameters.AddWithValue("@updateby", UserName);
                    cmd.Parameters.AddWithValue("@SSitename", Sitename);
                    cmd.Parameters.AddWithValue("@Designation", Designation);
                    i = cmd.ExecuteNonQuery();
                    if (i < 0)
                        meassage = "Receipt Initial Details Deleted Successfully";
                    else
                        meassage = "Receipt Initial Details Not Deleted Successfully";
                
            }
            return meassage;
        }
    }

    /// <summary>
    /// Form model for a vehicle's in/out receipt. Times, rate, tax and total are all kept as text,
    /// so any arithmetic must parse them first.
    /// </summary>
    public class ReceiptInOut
    {
        [Display(Name = "ID")]
        public int Receipt_ID { get; set; }
        [Required(ErrorMessage = "Enter Vehicles Number.")]
        public string Vehicle_Number { get; set; }
        public int VehicesTypes_ID { get; set; }
        [Required(AllowEmptyStrings = false, ErrorMessage = "Select Vehicle_Type.")]
        public string Vehicle_Type { get; set; }
        [Display(Name = "In_DateTime")]
        [DisplayFormat(DataFormatString = "{0:dd-MMM-yyyy}", ApplyFormatInEditMode = true)]
        [Required(ErrorMessage = "Enter Vehicle In Time .")]
        public string In_Time { get; set; }
        [Display(Name = "Out_DateTime")]
        [DisplayFormat(DataFormatString = "{0:dd-MMM-yyyy}", ApplyFormatInEditMode = true)]
        [Required(ErrorMessage = "Enter Vehicle Out Time .")]
        public string Out_Time { get; set; }
        public string Rate { get; set; }
        public string Tax { get; set; }
        public string Total { get; set; }
        public string Currentdate { get; set; }

    }
}
