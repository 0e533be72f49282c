/*
 * Serves the parking system's activity-log pages, choosing what to show from the signed-in user's
 * session values. Each action checks the session and then either redirects to the UserLogin login
 * page or loads a list of LogsModel rows. Admins get every log entry from SP_ViewActivity.
 * Supervisors and Managers get entries from SP_ViewActivityByManger, filtered by their own user
 * name and site name. When an exception is caught, its details are passed to
 * ErrorController.AddError and an empty view is returned.
 */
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
    public class LogsController : Controller
    {
        /// <summary>
        /// Read from the "DBConnection" entry when the controller is constructed; the two query
        /// helpers open their own connections from it.
        /// </summary>
        private string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();

        SqlConnection DeviceCon = new System.Data.SqlClient.SqlConnection();
        SqlCommand DeviceCommand;
        SqlDataReader dr;
        SqlConnection con = new SqlConnection();
        int Result;
        /// <summary>
        /// Copied from the session by the actions; only UserName and SiteName are passed on to a
        /// query.
        /// </summary>
        int UserId,SiteID;
        string result, UserName,SiteName;
        // GET: Log
        public ActionResult Index()
        {
            // The condition is true when any one of the five session keys is set; the view gets no
            // model.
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
        public ActionResult ViewLogActivity()
        {
            try
            {
                // As in Index, this passes when at least one of the five session keys is non-null,
                // and the branches below then read Designation and the other keys directly.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)

                {
                    // Compared exactly and case-sensitively: "Admin" gets the unfiltered list,
                    // "Supervisor" gets the list for its own user and site, and any other value,
                    // including "Manager", is sent to the login page.
                    if (Session["Designation"].ToString() == "Admin")
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        return View(ViewALLLogsDetails());
                    }
                    else if (Session["Designation"].ToString() == "Supervisor")
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        return View(ViewALLLogsDetailsManager(UserName,SiteName));
                    }
                    else
                    {
                        return RedirectToAction("LogIn", "UserLogin");
                    }
                       

                }
                else
                {

                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
            catch (Exception e)
            {
                // Records the failure and still renders the page, with a null model, so the user
                // sees the view rather than an error page.
                UserName = Session["UserName"].ToString();
                String errorMessage = e.Message;
                StackTrace st = new StackTrace(e, true);
                // The last frame of an exception's trace is the outermost method it passed
                // through, here this action; file name and line come back empty or zero when no
                // symbol information is available.
                string errorPath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string errorMethodEvent = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int errorLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string errortype = e.GetType().Name;
                ErrorController ev = new ErrorController();
                ErrorModel error = new ErrorModel();
                error.ErrorLine = errorLine;
                error.ErrorMessage = errorMessage;
                error.ErrorMethodEvent = errorMethodEvent;
                error.ErrorPath = errorPath;
                error.ErrorType = errortype;
                error.ErrUserName = UserName;
                ev.AddError(error);
                return View();
            }
        }
        /// <summary>
        /// NonAction stops MVC from exposing this public helper as a URL; it is called only from
        /// the actions.
        /// </summary>
        [NonAction]
        public List<LogsModel> ViewALLLogsDetails()
        {
            List<LogsModel> listLogsModel = new List<LogsModel>();
            using (SqlConnection con = new SqlConnection(strconnect))

            {
                // Takes no parameters and returns every log row; the whole result is buffered in a
                // DataTable before mapping.
                SqlCommand cmd = new SqlCommand("SP_ViewActivity", con) { CommandType = CommandType.StoredProcedure };
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                con.Open();
                sda.Fill(dt);
                // Each row becomes one LogsModel: a DBNull in ID makes Convert.ToInt32 throw,
                // while DBNull in a text column becomes an empty string; ActivityDate stays text
                // and ActivityFor takes the ActivityID column.
                foreach (DataRow dr in dt.Rows)
                {
                    listLogsModel.Add(new LogsModel               
                    {
                        Log_ID = Convert.ToInt32(dr["ID"]),
                        ActivityName = Convert.ToString(dr["ActivityType"]),
                        ActivityBy = Convert.ToString(dr["UserName"]),
                        SiteName = Convert.ToString(dr["SiteName"]),
                        ActivityDate = Convert.ToString(dr["ActivityDate"]),
                        ActivityFor = Convert.ToString(dr["ActivityID"]),
                        ActivityForName =Convert.ToString(dr["ActivityForName"]),
                        Designation= Convert.ToString(dr["UserType"])
                    });
                }
                // The using block's Dispose also closes the connection, so an exception from Fill
                // still releases it.
                con.Close();
            }
            // An empty result set yields an empty list, not null.
            return listLogsModel;
            }
        /// <summary>
        /// Manager-only counterpart of ViewLogActivity; it uses the same filtered query as the
        /// Supervisor branch there.
        /// </summary>
        public ActionResult ViewLogActivityManger()
        {
            try
            {
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    // Only the exact string "Manager" passes; every other designation, including
                    // "Admin", is redirected to log in.
                    if (Session["Designation"].ToString() == "Manager")
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        return View(ViewALLLogsDetailsManager(UserName, SiteName));
                    }
                    else
                    {
                        return RedirectToAction("LogIn", "UserLogin");
                    }
                }
                else
                {

                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
            catch (Exception e)
            {
                // Same error recording as in ViewLogActivity, with the failing user's name taken
                // from the session.
                UserName = Session["UserName"].ToString();
                String errorMessage = e.Message;
                StackTrace st = new StackTrace(e, true);
                string errorPath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string errorMethodEvent = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int errorLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string errortype = e.GetType().Name;
                ErrorController ev = new ErrorController();
                ErrorModel error = new ErrorModel();
                error.ErrorLine = errorLine;
                error.ErrorMessage = errorMessage;
                error.ErrorMethodEvent = errorMethodEvent;
                error.ErrorPath = errorPath;
                error.ErrorType = errortype;
                error.ErrUserName = UserName;
                ev.AddError(error);
                return View();
            }
        }

        /// <summary>
        /// Shared by the Supervisor branch of ViewLogActivity and by ViewLogActivityManger.
        /// </summary>
        [NonAction]
        public List<LogsModel> ViewALLLogsDetailsManager(string username, string sitename)
        {
            List<LogsModel> listLogsModel = new List<LogsModel>();
            using (SqlConnection con = new SqlConnection(strconnect))

            {
                // The procedure filters by the caller's user name and site name; the rows come
                // back in the same column shape as SP_ViewActivity, so the mapping below matches
                // the unfiltered helper.
                SqlCommand cmd = new SqlCommand("SP_ViewActivityByManger", con) { CommandType = CommandType.StoredProcedure };
                 // AddWithValue infers the SQL type from the .NET string value, so both filters
                 // are sent as string parameters rather than spliced into SQL text.
                 cmd.Parameters.AddWithValue("@Username", username);
                cmd.Parameters.AddWithValue("@Sitename", sitename);
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                con.Open();
                sda.Fill(dt);
                // Mapping is identical to ViewALLLogsDetails, so a column rename in either stored
                // procedure must be applied in both helpers.
                foreach (DataRow dr in dt.Rows)
                {
                    listLogsModel.Add(new LogsModel
                    {
                        Log_ID = Convert.ToInt32(dr["ID"]),
                        ActivityName = Convert.ToString(dr["ActivityType"]),
                        ActivityBy = Convert.ToString(dr["UserName"]),
                        SiteName = Convert.ToString(dr["SiteName"]),
                        ActivityDate = Convert.ToString(dr["ActivityDate"]),
                        ActivityFor = Convert.ToString(dr["ActivityID"]),
                        ActivityForName = Convert.ToString(dr["ActivityForName"]),
                        Designation = Convert.ToString(dr["UserType"])
                    });
                }
                con.Close();
            }
            return listLogsModel;

        }
    }
}
