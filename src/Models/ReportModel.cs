/*
 * Holds the form and row models for the parking reports, and a mailer that sends the vehicle
 * report as an HTML table. SendEmail1 queries the filtered report and the stored SMTP account over
 * one connection and then closes it. It builds the body from the report rows and sends it
 * synchronously to the address in the VehicleReport. The returned message is set only once the
 * send completes, and any database, address or SMTP failure escapes as an exception.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Mail;
using System.Web;

namespace ParkingSystem.Models
{
    /// <summary>
    /// General report filter and row model; most values, including dates, times, counts and
    /// amounts, are kept as text.
    /// </summary>
    public class ReportModel
    {
        [Display(Name = "ID")]
        public int ID { get; set; }
        public int Site_ID { get; set; }
        public int VehicesTypes_ID { get; set; }
        [Display(Name = "Vehicle_Type")]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Select Vehicle_Type.")]
        public string Vehicle_Type { get; set; }

        [Display(Name = "Site_Name")]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Select Site Name.")]
        public string SiteName { get; set; }
       
        [Required(ErrorMessage = "Enter Vehicle Number.")]
        public string Vehicle_Number { get; set; }
        [Required(ErrorMessage = "Enter User Name.")]
        public string User_Name { get; set; }
        [Display(Name = "Start_Date")]
        [Required(ErrorMessage = "Enter Site Start Date.")]
        [DisplayFormat(DataFormatString = "{0:dd-MMM-yyyy}", ApplyFormatInEditMode = true)]
        public string StartDate { get; set; }
        [Display(Name = "End_Date")]
        
        public string EndDate { get; set; }
        [Display(Name = "Start_Time")]
        [Required(ErrorMessage = "Enter Site Start Time.")]
        public string StartTime { get; set; }
        [Display(Name = "End_Time")]
        public string EndTime { get; set; }
        public string Date { get; set; }
        public string IMEI_Number { get; set; }
        public string User_Type { get; set; }
        public string No_Of_Vehicles { get; set; }
        public string Amount { get; set; }

        public string Charge_Type { get; set; }
    }

    /// <summary>
    /// Daily report row; its count and amount are text, so totals need parsing.
    /// </summary>
    public class DailyReport
    {
        [Display(Name = "ID")]
        public int ID { get; set; }
        [Display(Name = "Vehicle_Type")]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Select Vehicle_Type.")]
        public string Vehicle_Type { get; set; }

        [Display(Name = "Site_Name")]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Select Site Name.")]
        public string SiteName { get; set; }
        public string Date { get; set; }
       
        [Required(ErrorMessage = "Enter Vehicle Number.")]
        public string Vehicle_Number { get; set; }
        public string No_Of_Vehicles { get; set; }
        public string Amount { get; set; }
    }


    /// <summary>
    /// Rate and charges report row that pairs a site and a vehicle type with an amount and a charge
    /// type.
    /// </summary>
    public class RateAndChargesReport
    {
        [Display(Name = "ID")]
        public int ID { get; set; }
     
        [Display(Name = "Site_Name")]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Select Site Name.")]
        public string SiteName { get; set; }
        [Display(Name = "Vehicle_Type")]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Select Vehicle_Type.")]
        public string Vehicle_Type { get; set; }
        public string Amount { get; set; }

        public string Charge_Type { get; set; }
    }



    /// <summary>
    /// Receipt report row; StartTime is required while EndTime is optional.
    /// </summary>
    public class ReceiptReport
    {
        [Display(Name = "ID")]
        public int ID { get; set; }
        [Display(Name = "Vehicle_Type")]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Select Vehicle_Type.")]
        public string Vehicle_Type { get; set; }

        [Display(Name = "Site_Name")]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Select Site Name.")]
        public string SiteName { get; set; }
        public string Date { get; set; }
        [Required(ErrorMessage = "Enter Vehicle Number.")]
        public string Vehicle_Number { get; set; }
        [Display(Name = "Start_Time")]
        [Required(ErrorMessage = "Enter Site Start Time.")]
        public string StartTime { get; set; }
        [Display(Name = "End_Time")]
        public string EndTime { get; set; }
        public string Amount { get; set; }
    }

    /// <summary>
    /// Site report row; only SiteName and User_Name are required.
    /// </summary>
    public class SiteReport
    {
        [Display(Name = "ID")]
        public int ID { get; set; }
        [Display(Name = "Site_Name")]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Select Site Name.")]
        public string SiteName { get; set; }
        public string Date { get; set; }
        public string IMEI_Number { get; set; }
        public string User_Type { get; set; }
        [Required(ErrorMessage = "Enter User Name.")]
        public string User_Name { get; set; }
    }

    /// <summary>
    /// Filters and recipient for the mailed vehicle report. SendEmail1 passes SiteName,
    /// Vehicle_Type, Vehicle_Number and Date to SP_GetVehicleReports and sends to Email; it reads
    /// no other field.
    /// </summary>
    public class VehicleReport
    {
        [Display(Name = "ID")]
        public int ID { get; set; }
        public int VehicesTypes_ID { get; set; }
        [Display(Name = "Vehicle_Type")]
        public string Vehicle_Type { get; set; }
        public int Site_ID { get; set; }
        [Display(Name = "Site_Name")]
        public string SiteName { get; set; }
        [Display(Name = "In_Time")]
        [DisplayFormat(DataFormatString = "{0:dd-MMM-yyyy}", ApplyFormatInEditMode = true)]
        public string InTime { get; set; }
        [Display(Name = "Out_Time")]
        public string OutTime { get; set; }
        public string Date { get; set; }
        public string Vehicle_Number { get; set; }
        public string Amount { get; set; }
        public string Charge_Type { get; set; }
        public string Total_Amount { get; set; }
        public string TotalParkAmount { get; set; }
        public string Email { get; set; }
    }
    public class Screentable
    {
    }
    public class SendEmail
    {
        /// <summary>
        /// Read at construction, so a missing DBConnection entry makes new SendEmail() throw.
        /// </summary>
        string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();
        int i;
        string meassage;

        /// <summary>
        /// Mails the vehicle report (SP_GetVehicleReports with VH1's filters; none gives every
        /// row) to VH1.Email through the SMTP account of SP_GetEmailCreadential, and returns the
        /// message shown to the user.
        /// </summary>
        public string SendEmail1(VehicleReport VH1, string Username, string sitename, string designation)
        {
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                // One open connection serves both procedures below. Fill leaves an already-open
                // connection open, so it stays open until the explicit Close.
                con.Open();
                SqlCommand cmd = new SqlCommand("SP_GetVehicleReports", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@SearchBySiteName", VH1.SiteName);
                cmd.Parameters.AddWithValue("@SearchVehicleType", VH1.Vehicle_Type);
                cmd.Parameters.AddWithValue("@VehicleNumber", VH1.Vehicle_Number);
                cmd.Parameters.AddWithValue("@SearchByDate", VH1.Date);
                DataTable report = new DataTable();
                new SqlDataAdapter(cmd).Fill(report);

                SqlCommand credCmd = new SqlCommand("SP_GetEmailCreadential", con);
                credCmd.CommandType = CommandType.StoredProcedure;
                DataTable cred = new DataTable();
                new SqlDataAdapter(credCmd).Fill(cred);
                // Closing before the mail is built and sent means the database connection is not
                // held during the SMTP exchange.
                con.Close();

                // The user-supplied name, designation and site are HTML-encoded because the body
                // is sent as HTML; a name like "A&B" then shows as text instead of breaking the
                // markup.
                string msg = "Hello,<br />Vehicle report sent by " + HttpUtility.HtmlEncode(Username) + " (" + HttpUtility.HtmlEncode(designation) + ", " + HttpUtility.HtmlEncode(sitename) + ").<br /><br />";
                msg += "<table border=\"1\"><tr><th>Site</th><th>Vehicle Number</th><th>Vehicle Type</th><th>Charge Type</th><th>In Time</th><th>Out Time</th><th>Amount</th></tr>";
                foreach (DataRow row in report.Rows)
                {
                    msg += "<tr>";
                    // This column order must match the header cells above: Site_Name fills Site,
                    // Vehicle_No fills Vehicle Number, and so on through ParkingAmount under
                    // Amount. A column absent from the result throws ArgumentException.
                    foreach (string column in new[] { "Site_Name", "Vehicle_No", "Vehicles_Type", "SiteTypename", "InTime", "OutTime", "ParkingAmount" })
                    {
                        // Every cell is encoded too, and NULL values render as empty cells.
                        msg += "<td>" + HttpUtility.HtmlEncode(Convert.ToString(row[column])) + "</td>";
                    }
                    msg += "</tr>";
                }
                msg += "</table><br />Thanks & Regards.";

                MailMessage mailMessage = new MailMessage();
                // Only the first credential row is used, as both the sender address and the login;
                // an empty result throws IndexOutOfRangeException.
                mailMessage.From = new MailAddress(cred.Rows[0]["UserEmail_ID"].ToString());
                // Throws if Email is null, empty or not a valid address, before any mail is sent.
                mailMessage.To.Add(VH1.Email);
                mailMessage.Subject = "Vehicle Report";
                mailMessage.IsBodyHtml = true;
                mailMessage.Body = msg;
                SmtpClient client = new SmtpClient();
                client.Host = cred.Rows[0]["Host"].ToString();
                // A PortNumber that is not an integer string throws FormatException.
                client.Port = Convert.ToInt32(cred.Rows[0]["PortNumber"].ToString());
                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                client.Credentials = new NetworkCredential(cred.Rows[0]["UserEmail_ID"].ToString(), cred.Rows[0]["Password"].ToString());
                // Send blocks until the server accepts the message. An SmtpException skips the
                // line below, so the success text is never returned for a failed send.
                client.Send(mailMessage);
                meassage = "Vehicle Report Mail Sent Successfully";
            }
            return meassage;
        }
    }
}
