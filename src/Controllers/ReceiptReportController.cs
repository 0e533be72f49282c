/*
 * Prepares the receipt report page. After a session check, it loads the site list and the
 * vehicle-type list from stored procedures and puts them in ViewBag for the view's selectors. Each
 * loader opens its own connection, fills a DataTable and maps each row to a ReportModel carrying
 * only the two fields it needs. A failure is recorded through ErrorController and the view is
 * still rendered.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web;
using System.Web.Mvc;
using ParkingSystem.Models;

namespace ParkingSystem.Controllers
{
    /// <summary>
    /// As in the receipt-number controller, these fields are filled from Session for each request
    /// and are not shared between requests.
    /// </summary>
    public class ReceiptReportController : Controller
    {
        #region Connectionstring
        SqlCommand DeviceCommand;
        SqlDataReader dr;
        string strconnect = System.Configuration.ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();

        SqlConnection con = new SqlConnection();

        int Result = new int();
        int UserId;
        int SiteID = new int();
        string result;
        string UserName;
        string SiteName;
        string Designation;
        #endregion

        /// <summary>
        /// Runs SP_GetSiteName and returns one ReportModel per site with only Site_ID and SiteName
        /// set.
        /// </summary>
        private List<ReportModel> BindSiteDetails()
        {
            using (SqlConnection new_con = new SqlConnection(strconnect))
            {

                List<ReportModel> SiteReceiptList = new List<ReportModel>();
                SqlDataAdapter SDA = new SqlDataAdapter(new SqlCommand("SP_GetSiteName", new_con)
                {
                    CommandType = CommandType.StoredProcedure
                });

                DataTable dt = new DataTable();
                new_con.Open();
                SDA.Fill(dt);

                // Site_ID goes through ToString and then Convert.ToInt32, so a value of 7 becomes
                // "7" and then 7; a DBNull would become "" and throw a FormatException.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ReportModel br = new ReportModel();

                    br.Site_ID = Convert.ToInt32(dt.Rows[i]["Site_ID"].ToString());
                    br.SiteName = dt.Rows[i]["Site_Name"].ToString();


                    SiteReceiptList.Add(br);
                }

                new_con.Close();
                return SiteReceiptList;
            }

        }

        /// <summary>
        /// Runs SP_GetvehiclesTypesName and returns one ReportModel per vehicle type, using the ID
        /// and Vehicles_Type columns.
        /// </summary>
        private List<ReportModel> BindVehiclesTypes()
        {
            using (SqlConnection new_con = new SqlConnection(strconnect))
            {

                List<ReportModel> VehicleReceiptList = new List<ReportModel>();
                SqlDataAdapter SDA = new SqlDataAdapter(new SqlCommand("SP_GetvehiclesTypesName", new_con)
                {
                    CommandType = CommandType.StoredProcedure
                });

                // This local DataTable named dr hides the class field of the same name inside this
                // method.
                DataTable dr = new DataTable();
                new_con.Open();
                SDA.Fill(dr);

                for (int i = 0; i < dr.Rows.Count; i++)
                {
                    ReportModel bas = new ReportModel();

                    bas.VehicesTypes_ID = Convert.ToInt32(dr.Rows[i]["ID"].ToString());
                    bas.Vehicle_Type = dr.Rows[i]["Vehicles_Type"].ToString();
                    VehicleReceiptList.Add(bas);
                }

                new_con.Close();
                return VehicleReceiptList;
            }

        }
        /// <summary>
        /// Renders the report index page once any login key is present in Session; Designation is
        /// not read here and does not limit access.
        /// </summary>
        public ActionResult Index()
        {

            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                UserName = Session["UserName"].ToString();
                UserId = Convert.ToInt32(Session["UserID"]);
                SiteID = Convert.ToInt32(Session["SiteID"]);
                SiteName = Session["SiteName"].ToString();
                return View();
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }
        // GET: ReceiptReport
        public ActionResult ViewReceiptReport()
        {
            // The session check and both list loads sit inside the try, so a database failure in
            // either loader is logged instead of propagating.
            try
            {
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    ReceiptReportController receipt = new ReceiptReportController();
                   
                    // The view reads these two ViewBag entries for its site and vehicle-type
                    // choices; the sites are loaded first, and an exception there skips the
                    // vehicle list.
                    ViewBag.SiteNameList = BindSiteDetails();
                    ViewBag.VehicleTypeList = BindVehiclesTypes();
                    ModelState.Clear();
                    return View();
                    
                   
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }

            catch (Exception ex)
            {
                // Same error-recording steps as the other controllers: message, type, last stack
                // frame and user name are stored through ErrorController.AddError.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string filePath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string methodName = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int lineNumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string errortype = ex.GetType().Name;
                ErrorController errln = new ErrorController();
                ErrorModel err = new ErrorModel();
                err.ErrorLine = lineNumber;
                err.ErrorMessage = Message;
                err.ErrorMethodEvent = methodName;
                err.ErrorPath = filePath;
                err.ErrorType = errortype;
                err.ErrUserName = UserName;
                errln.AddError(err);
                // The view is still rendered after a failure, with only those ViewBag lists that
                // were set before the exception.
                return View();
            }
        }
    }
}
