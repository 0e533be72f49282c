/*
 * Serves the receipt-in and receipt-out pages. Each action first checks the session, copies the
 * user and site values into fields, and returns its view. The two receipt actions also put two
 * values in ViewBag for the view: the vehicle type list that BindVehiclesTypes reads from a stored
 * procedure, and the current short date. A request passes the check if any one of the five session
 * keys is set; if none is set, it is redirected to LogIn on UserLogin.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Mvc;
using ParkingSystem.Models;
using ApiDbProcessor;
using System.Configuration;

namespace ParkingSystem.Controllers
{
    public class Receipt_In_OutController : Controller
    {
        /// <summary>
        /// This runs when the controller is constructed. If the DBConnection entry is absent, the
        /// indexer returns null and ToString throws before any action runs.
        /// </summary>
        String strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();
        SqlCommand DeviceCommand;
        SqlDataReader dr;
        SqlConnection con = new SqlConnection();
        /// <summary>
        /// These are instance fields, and MVC builds a new controller for each request, so values
        /// set here last only for that request.
        /// </summary>
        int Result,UserId,SiteID;
        String result,UserName,SiteName;

        // GET: Receipt_In_Out
        public ActionResult Index()
        {
            // The test passes when any one key is non-null. Convert.ToInt32 turns a null UserID or
            // SiteID into 0, while ToString needs UserName and SiteName to be present.
            if ((Session["UserName"] != null) || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                UserName = Session["UserName"].ToString();
                UserId = Convert.ToInt32(Session["UserID"]);
                SiteID = Convert.ToInt32(Session["SiteID"]);
                SiteName = Session["SiteName"].ToString();
                return View();
            }
            return RedirectToAction("LogIn", "UserLogin");
        }

        public ActionResult ViewReceiptIn()
        {
            if ((Session["UserName"] != null) || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                UserName = Session["UserName"].ToString();
                UserId = Convert.ToInt32(Session["UserID"]);
                SiteID = Convert.ToInt32(Session["SiteID"]);
                SiteName = Session["SiteName"].ToString();
                ReceiptInOut read = new ReceiptInOut();
                // Clears posted values and validation errors so the view renders from a fresh
                // state rather than echoing earlier input.
                ModelState.Clear();
                ViewBag.VehicleTypeList = BindVehiclesTypes();
                read.In_Time = DateTime.Now.ToString();
                // Formatted with the server's current culture.
                ViewBag.GetDate = DateTime.Now.ToShortDateString();
                return View();
            }
            return RedirectToAction("LogIn", "UserLogin");
        }


        /// <summary>
        /// Runs SP_GetvehiclesTypesName and maps each row's ID and Vehicles_Type columns into a
        /// ReceiptInOut. If the procedure returns no rows, the list is empty.
        /// </summary>
        List<ReceiptInOut> BindVehiclesTypes()
        {
            using (SqlConnection retail = new SqlConnection(strconnect))
            {
                List<ReceiptInOut> getDetails = new List<ReceiptInOut>();
                SqlDataAdapter adap = new SqlDataAdapter(new SqlCommand("SP_GetvehiclesTypesName", retail) { CommandType = CommandType.StoredProcedure });
                DataTable dt = new DataTable();
                // Fill opens and closes a closed connection by itself, but leaves an already open
                // one open, which is why Close follows the loop.
                retail.Open();
                adap.Fill(dt);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ReceiptInOut getdetails = new ReceiptInOut();
                    // The ID goes through its string form, so an ID of 12 becomes "12" and parses
                    // back to 12. A DBNull ID becomes "" and makes Convert.ToInt32 throw
                    // FormatException.
                    getdetails.VehicesTypes_ID = Convert.ToInt32(dt.Rows[i]["ID"].ToString());
                    getdetails.Vehicle_Type = dt.Rows[i]["Vehicles_Type"].ToString();
                    getDetails.Add(getdetails);
                }
                retail.Close();
                return getDetails;
            }
        }


       

        /// <summary>
        /// Follows the same steps as ViewReceiptIn, with the same session check, vehicle type list
        /// and date in ViewBag.
        /// </summary>
        public ActionResult ViewReceiptOut()
        {
            if ((Session["UserName"] != null) || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                UserName = Session["UserName"].ToString();
                UserId = Convert.ToInt32(Session["UserID"]);
                SiteID = Convert.ToInt32(Session["SiteID"]);
                SiteName = Session["SiteName"].ToString();
                ReceiptInOut read = new ReceiptInOut();
                ModelState.Clear();

                ViewBag.VehicleTypeList = BindVehiclesTypes();
                read.Out_Time = DateTime.Now.ToString();
                ViewBag.GetDate = DateTime.Now.ToShortDateString();


                return View();
            }
            return RedirectToAction("LogIn", "UserLogin");
        }
       
    }
}
