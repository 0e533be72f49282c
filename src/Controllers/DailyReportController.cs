/*
 * Serves the parking system's daily report pages, gated on session values. Index and
 * ViewDailyReport copy the user and site values from session into per-request fields, or else
 * redirect to the UserLogin LogIn action. ViewDailyReport also loads the site list and the
 * vehicle-type list from two stored procedures into ViewBag for its view. If that action throws,
 * the exception's message, type and outermost stack frame are recorded through
 * ErrorController.AddError with the user name, and the view is still returned.
 */
using ApiDbProcessor;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Web;
using System.Web.Mvc;
using System.Data;
using ParkingSystem.Models;
using System.Diagnostics;


namespace ParkingSystem.Controllers
{
    public class DailyReportController : Controller
    {
        /// <summary>
        /// Read from the DBConnection entry each time a controller instance is built; both Bind
        /// methods open their own connections from this string.
        /// </summary>
        string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();
        SqlCommand DeviceCommand;
        SqlConnection con = new SqlConnection();
        SqlDataReader dr;
        int Result;
        /// <summary>
        /// Filled from session by the actions; MVC builds a new controller for each request, so
        /// these values last only for that request.
        /// </summary>
        int UserId, SiteID;
        string result;
        string UserName, SiteName,Designation;
        /// <summary>
        /// Runs SP_GetSiteName and maps each row's Site_ID and Site_Name into a ReportModel,
        /// keeping the procedure's row order; an empty result set gives an empty list.
        /// </summary>
        private List<ReportModel> BindSiteDetails()
        {

            using (SqlConnection con = new SqlConnection(strconnect))
            {
                List<ReportModel> mdl = new List<ReportModel>();
                SqlDataAdapter apt = new SqlDataAdapter("SP_GetSiteName", con);
                apt.SelectCommand.CommandType = CommandType.StoredProcedure;
                DataTable dt = new DataTable();
                con.Open();
                apt.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ReportModel Designationmodel = new ReportModel();
                    // Site_ID goes through its string form, so a DBNull value becomes an empty
                    // string and Convert.ToInt32 throws FormatException.
                    Designationmodel.Site_ID = Convert.ToInt32(dt.Rows[i]["Site_ID"].ToString());
                    Designationmodel.SiteName = dt.Rows[i]["Site_Name"].ToString();
                    mdl.Add(Designationmodel);
                }
                con.Close();
                return mdl;
            }

        }

        /// <summary>
        /// Same pattern as BindSiteDetails for SP_GetvehiclesTypesName: the ID column fills
        /// VehicesTypes_ID and Vehicles_Type fills Vehicle_Type.
        /// </summary>
        private List<ReportModel> BindVehiclesTypes()
        {

            using (SqlConnection con = new SqlConnection(strconnect))
            {
                List<ReportModel> data = new List<ReportModel>();
                SqlDataAdapter apt = new SqlDataAdapter("SP_GetvehiclesTypesName", con);
                apt.SelectCommand.CommandType = CommandType.StoredProcedure;
                DataTable dt = new DataTable();
                con.Open();
                apt.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ReportModel Reportmodel = new ReportModel();
                    Reportmodel.VehicesTypes_ID = Convert.ToInt32(dt.Rows[i]["ID"].ToString());
                    Reportmodel.Vehicle_Type = dt.Rows[i]["Vehicles_Type"].ToString();
                    data.Add(Reportmodel);
                }
                con.Close();
                return data;
            }

        }


        // GET: DailyReport
        public ActionResult Index()
        {
            // The branch is taken when at least one of the five session keys is set; Designation
            // is tested but not read here.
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

        [HttpGet]
        public ActionResult ViewDailyReport()
        {
            try
            {
                // Same session test as Index; the two lists below are loaded only on this branch.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    DailyReportController objDevice = new DailyReportController();
                    // Both lookups hit the database before the view renders, so an exception from
                    // either one lands in the catch below.
                    ViewBag.SiteNameList = BindSiteDetails();
                    ViewBag.VehicleTypeList = BindVehiclesTypes();

                    // Clearing model state lets the view render from fresh values rather than from
                    // any entries already recorded for this request.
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
                UserName = Session["UserName"].ToString();
                string exceptionMsg = ex.Message;
                var st = new StackTrace(ex, true);
                // The last frame of the exception's trace is the outermost one, the method that
                // caught it; file name and line number come back as null and 0 when no debug
                // symbols are available.
                var frame = st.GetFrame(st.FrameCount - 1);
                var exceptionPath = frame.GetFileName();
                var exceptionMethod = frame.GetMethod().ToString();
                var exceptionLineNumber = frame.GetFileLineNumber();
                string exceptionType = ex.GetType().Name;
                ErrorController objCNT = new ErrorController();
                ErrorModel objErr = new ErrorModel();
                objErr.ErrorLine = exceptionLineNumber;
                objErr.ErrorMessage = exceptionMsg;
                objErr.ErrorMethodEvent = exceptionMethod;
                objErr.ErrorPath = exceptionPath;
                objErr.ErrorType = exceptionType;
                objErr.ErrUserName = UserName;
                // After the error is stored, the same view is returned, although the ViewBag lists
                // may not have been set.
                objCNT.AddError(objErr);
                return View();
            }

        }
    }
}
