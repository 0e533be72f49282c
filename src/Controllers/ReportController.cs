/*
 * Serves the report pages. Every action checks the session in the same way: if any one of five
 * keys is set, it copies user and site values into fields and renders its view; if none is set, it
 * redirects to LogIn on UserLogin. The vehicle report fills ViewBag.VehicleTypeList from
 * BindVehiclesTypes. The site, user, sale and receipt reports fill ViewBag.SitedeptList from
 * BindSiteDetails. Both helpers run a stored procedure over the DBConnection connection string and
 * map its rows into ReportModel objects. Every action except Index wraps its work in a try block;
 * the catch gathers the exception's message, type and top-level stack frame into an ErrorModel,
 * passes it to ErrorController.AddError, and still returns the view.
 */
using ApiDbProcessor;
using ParkingSystem.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web;
using System.Web.Mvc;

namespace ParkingSystem.Controllers
{
    public class ReportController : Controller
    {
        /// <summary>
        /// This runs when the controller is constructed. A missing DBConnection entry makes
        /// ToString throw on null before any action runs.
        /// </summary>
        String strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();
        SqlCommand DeviceCommand;
        SqlDataReader dr;
        SqlConnection con = new SqlConnection();
        /// <summary>
        /// These are per-request state: MVC creates a new controller for each request, so these
        /// fields do not carry values between requests.
        /// </summary>
        int Result, UserId, SiteID;
        String result, UserName, SiteName;
        // GET: Report
        public ActionResult Index()
        {
            // Passes when any one key is non-null. Convert.ToInt32 maps a null UserID or SiteID to
            // 0, while ToString needs UserName and SiteName to be present.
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

        /// <summary>
        /// Renders the vehicle report view with the vehicle type list for its filter choices.
        /// Errors thrown while building the list are logged, and the view is still rendered.
        /// </summary>
        public ActionResult ViewVehicleReport()
        {
            try
            {
                if ((Session["UserName"] != null) || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    var sessionObj = new ReportController();
                    // Runs a database query on each request; if it throws, control moves to the
                    // catch below and ViewBag holds no list.
                    ViewBag.VehicleTypeList = BindVehiclesTypes();
                    // Clears posted values and validation errors so the view does not show earlier
                    // input.
                    ModelState.Clear();
                    return View();
                }
                return RedirectToAction("LogIn", "UserLogin");
            }
            catch (Exception ex)
            {
                // Reads the session again in the catch, so the logged user name reflects the
                // session at the time of failure.
                UserName = Session["UserName"].ToString();
                string ErrorMessage = ex.Message;
                // Passing true captures file and line details, which are only present when debug
                // symbols are available. Without them, GetFileName returns null and
                // GetFileLineNumber returns 0.
                StackTrace stackTrace = new StackTrace(ex, true);
                // The last frame of an exception's trace is the outermost one, which is the method
                // holding this try. For example, a throw inside BindVehiclesTypes gives two
                // frames, and index 1 points at the call site in this action.
                string ErrorPath = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetFileName();
                string ErrorMethodEvent = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetMethod().ToString();
                int ErrorLine = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetFileLineNumber();
                string ErrorType = ex.GetType().Name;

                ErrorController adderrorlog = new ErrorController();
                ErrorModel data = new ErrorModel();
                data.ErrorLine = ErrorLine;
                data.ErrorMessage = ErrorMessage;
                data.ErrorMethodEvent = ErrorMethodEvent;
                data.ErrorPath = ErrorPath;
                data.ErrorType = ErrorType;
                data.ErrUserName = UserName;
                // The ErrorController is constructed directly rather than through MVC routing, and
                // the filled model is passed straight to AddError.
                adderrorlog.AddError(data);

                // Returns the view even after a failure, so the user sees the page rather than an
                // error response.
                return View();
            }
        }

        /// <summary>
        /// Runs SP_GetSiteName and maps each row's Site_ID and Site_Name into a ReportModel. If no
        /// rows come back, it returns an empty list.
        /// </summary>
        List<ReportModel> BindSiteDetails()
        {
            using (SqlConnection retail = new SqlConnection(strconnect))
            {
                List<ReportModel> getDetails = new List<ReportModel>();
                SqlDataAdapter adap = new SqlDataAdapter(new SqlCommand("SP_GetSiteName", retail) { CommandType = CommandType.StoredProcedure });
                DataTable dt = new DataTable();
                // Because the connection is opened before Fill, Fill leaves it open. The explicit
                // Close and the using block both end it.
                retail.Open();
                adap.Fill(dt);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ReportModel getdetails = new ReportModel();
                    // The ID is parsed from its string form: a Site_ID of 5 becomes "5" and then
                    // 5, while a DBNull becomes "" and throws FormatException.
                    getdetails.Site_ID = Convert.ToInt32(dt.Rows[i]["Site_ID"].ToString());
                    getdetails.SiteName = dt.Rows[i]["Site_Name"].ToString();
                    getDetails.Add(getdetails);
                }
                retail.Close();
                return getDetails;
            }
        }

        /// <summary>
        /// Same mapping as BindSiteDetails, but it reads SP_GetvehiclesTypesName and fills
        /// VehicesTypes_ID and Vehicle_Type from the ID and Vehicles_Type columns.
        /// </summary>
        List<ReportModel> BindVehiclesTypes()
        {
            using (SqlConnection retail = new SqlConnection(strconnect))
            {
                List<ReportModel> getDetails = new List<ReportModel>();
                SqlDataAdapter adap = new SqlDataAdapter(new SqlCommand("SP_GetvehiclesTypesName", retail) { CommandType = CommandType.StoredProcedure });
                DataTable dt = new DataTable();
                retail.Open();
                adap.Fill(dt);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ReportModel getdetails = new ReportModel();
                    // A DBNull ID turns into "" here, and Convert.ToInt32 then throws
                    // FormatException. That exception reaches the calling action's catch.
                    getdetails.VehicesTypes_ID = Convert.ToInt32(dt.Rows[i]["ID"].ToString());
                    getdetails.Vehicle_Type = dt.Rows[i]["Vehicles_Type"].ToString();
                    getDetails.Add(getdetails);
                }
                retail.Close();
                return getDetails;
            }
        }

        /// <summary>
        /// Renders the site report with the site list in ViewBag.SitedeptList. It uses the same
        /// session check and error logging as ViewVehicleReport.
        /// </summary>
        public ActionResult ViewSiteReport()
        {
            try
            {
                if ((Session["UserName"] != null) || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    var sessionObj = new ReportController();
                    // This database call is the step most likely to throw; on failure the catch
                    // logs it and renders the view without the list.
                    ViewBag.SitedeptList = BindSiteDetails();
                    ModelState.Clear();
                    return View();
                }
                return RedirectToAction("LogIn", "UserLogin");
            }
            catch (Exception ex)
            {
                UserName = Session["UserName"].ToString();
                string ErrorMessage = ex.Message;
                StackTrace stackTrace = new StackTrace(ex, true);
                string ErrorPath = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetFileName();
                string ErrorMethodEvent = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetMethod().ToString();
                int ErrorLine = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetFileLineNumber();
                string ErrorType = ex.GetType().Name;

                ErrorController adderrorlog = new ErrorController();
                ErrorModel data = new ErrorModel();
                data.ErrorLine = ErrorLine;
                data.ErrorMessage = ErrorMessage;
                data.ErrorMethodEvent = ErrorMethodEvent;
                data.ErrorPath = ErrorPath;
                data.ErrorType = ErrorType;
                data.ErrUserName = UserName;
                adderrorlog.AddError(data);

                return View();
            }
        }

        /// <summary>
        /// Renders the user report. It uses the same site list, session check and logging as
        /// ViewSiteReport; only the returned view differs.
        /// </summary>
        public ActionResult ViewUserReport()
        {
            try
            {
                if ((Session["UserName"] != null) || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    var sessionObj = new ReportController();
                    ViewBag.SitedeptList = BindSiteDetails();
                    ModelState.Clear();
                    return View();
                }
                return RedirectToAction("LogIn", "UserLogin");
            }
                 catch (Exception ex)
            {
                // The logged frame, message and type come from the exception caught here, and the
                // user name comes from the current session.
                UserName = Session["UserName"].ToString();
                string ErrorMessage = ex.Message;
                StackTrace stackTrace = new StackTrace(ex, true);
                string ErrorPath = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetFileName();
                string ErrorMethodEvent = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetMethod().ToString();
                int ErrorLine = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetFileLineNumber();
                string ErrorType = ex.GetType().Name;

                ErrorController adderrorlog = new ErrorController();
                ErrorModel data = new ErrorModel();
                data.ErrorLine = ErrorLine;
                data.ErrorMessage = ErrorMessage;
                data.ErrorMethodEvent = ErrorMethodEvent;
                data.ErrorPath = ErrorPath;
                data.ErrorType = ErrorType;
                data.ErrUserName = UserName;
                adderrorlog.AddError(data);

                return View();
            }
        }

        /// <summary>
        /// Renders the sale report with the site list in ViewBag.SitedeptList, following the same
        /// steps as ViewSiteReport.
        /// </summary>
        public ActionResult ViewSaleReport()
        {
            try
            {
                if ((Session["UserName"] != null) || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    var sessionObj = new ReportController();
                    ViewBag.SitedeptList = BindSiteDetails();
                    ModelState.Clear();
                    return View();
                }
                return RedirectToAction("LogIn", "UserLogin");
            }
            catch (Exception ex)
            {
                // The same logging sequence: collect the exception's details, fill an ErrorModel,
                // and hand it to AddError before rendering the view.
                UserName = Session["UserName"].ToString();
                string ErrorMessage = ex.Message;
                StackTrace stackTrace = new StackTrace(ex, true);
                string ErrorPath = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetFileName();
                string ErrorMethodEvent = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetMethod().ToString();
                int ErrorLine = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetFileLineNumber();
                string ErrorType = ex.GetType().Name;

                ErrorController adderrorlog = new ErrorController();
                ErrorModel data = new ErrorModel();
                data.ErrorLine = ErrorLine;
                data.ErrorMessage = ErrorMessage;
                data.ErrorMethodEvent = ErrorMethodEvent;
                data.ErrorPath = ErrorPath;
                data.ErrorType = ErrorType;
                data.ErrUserName = UserName;
                adderrorlog.AddError(data);

                return View();
            }
        }


        /// <summary>
        /// Renders the receipt report with the site list in ViewBag.SitedeptList, following the
        /// same steps as the other site-based reports.
        /// </summary>
        public ActionResult ViewReceiptReport()
        {
            try
            {
                if ((Session["UserName"] != null) || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    var sessionObj = new ReportController();
                    ViewBag.SitedeptList = BindSiteDetails();
                    ModelState.Clear();
                    return View();
                }
                return RedirectToAction("LogIn", "UserLogin");
            }
            catch (Exception ex)
            {
                // On failure, the user name is read from the session again for the error record.
                UserName = Session["UserName"].ToString();
                string ErrorMessage = ex.Message;
                StackTrace stackTrace = new StackTrace(ex, true);
                string ErrorPath = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetFileName();
                string ErrorMethodEvent = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetMethod().ToString();
                int ErrorLine = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetFileLineNumber();
                string ErrorType = ex.GetType().Name;

                ErrorController adderrorlog = new ErrorController();
                ErrorModel data = new ErrorModel();
                data.ErrorLine = ErrorLine;
                data.ErrorMessage = ErrorMessage;
                data.ErrorMethodEvent = ErrorMethodEvent;
                data.ErrorPath = ErrorPath;
                data.ErrorType = ErrorType;
                data.ErrUserName = UserName;
                adderrorlog.AddError(data);
                // The view is returned after the error is logged, so the page renders whether or
                // not the site list was loaded.
                return View();
            }
        }
    }
}
