/*
 * Serves the site report page to signed-in users and gives it the list of sites. Both actions copy
 * login values from session state into instance fields. ViewSiteReport also puts the site list,
 * which BindSiteDetails reads through the SP_GetSiteName stored procedure, into ViewBag before
 * rendering. Without session values the user is redirected to the UserLogin LogIn action. An
 * exception in ViewSiteReport is turned into an ErrorModel built from its stack trace and passed
 * to ErrorController.AddError, and the view is still returned.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web;
using System.Web.Mvc;
using ParkingSystem.Models;
using System.Reflection;
namespace ParkingSystem.Controllers
{
    public class SiteReportController : Controller
    {
        /// <summary>
        /// Read from the DBConnection configuration entry each time the controller is constructed;
        /// every query opens its own short-lived connection with it.
        /// </summary>
        private string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlCommand DeviceCommand;
        SqlDataReader dr;
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();
        int Result;
        /// <summary>
        /// Hold values copied from session by the actions; the catch block reuses UserName as the
        /// user recorded with an error.
        /// </summary>
        int UserId;
        int SiteID;
        string result;
        string UserName;
        string SiteName;
        string Designation;
        /// <summary>
        /// Fills a DataTable from SP_GetSiteName and maps each row to a ReportModel that carries
        /// only Site_ID and SiteName; an empty result gives an empty list.
        /// </summary>
        private List<ReportModel> BindSiteDetails()
        {
            using (SqlConnection Connect = new SqlConnection(strconnect))
            {
                List<ReportModel> List = new List<ReportModel>();
                SqlCommand cmd = new SqlCommand("SP_GetSiteName", Connect);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(cmd);
                DataTable dbdataset = new DataTable();
                Connect.Open();
                sqlDataAdapter.Fill(dbdataset);

                for (int i = 0; i < dbdataset.Rows.Count; i++)
                {
                    ReportModel report = new ReportModel();
                    // The ID goes through ToString before conversion, so a DBNull value becomes an
                    // empty string and Convert.ToInt32 throws a FormatException.
                    report.Site_ID = Convert.ToInt32(dbdataset.Rows[i]["Site_ID"].ToString());
                    report.SiteName = dbdataset.Rows[i]["Site_Name"].ToString();

                    List.Add(report);
                }
                Connect.Close();
                return List;
            }
        }
        public ActionResult Index()
        {
            // The branch is taken when at least one of the five session keys is non-null.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                UserName = Session["UserName"].ToString();
                UserId = Convert.ToInt32(Session["UserID"]);
                SiteID = Convert.ToInt32(Session["SiteID"]);
                SiteName = Session["SiteName"].ToString();
                return View();
            }
            return RedirectToAction("LogIn", "UserLogin");
        }
        public ActionResult ViewSiteReport()
        {
            try
            {
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    SiteReportController report = new SiteReportController();
                    // The view reads the site list from ViewBag.SiteNameList rather than from a
                    // model.
                    ViewBag.SiteNameList = BindSiteDetails();
                    ModelState.Clear();
                    return View();
                }
                return RedirectToAction("LogIn", "UserLogin");
            }
            catch (Exception Ex)
            {
                // The last frame of the exception's trace is the one nearest this action; its file
                // name and line come out as null and 0 when no debug symbols are loaded.
                UserName = Session["UserName"].ToString();
                var name = Ex.Message;
                StackTrace trace = new StackTrace(Ex, true);
                string Path = trace.GetFrame(trace.FrameCount - 1).GetFileName();
                string method = trace.GetFrame(trace.FrameCount - 1).GetMethod().ToString();
                int line = trace.GetFrame(trace.FrameCount - 1).GetFileLineNumber();
                string exType = Ex.GetType().Name;
                ErrorController error = new ErrorController();
                ErrorModel Errmodel = new ErrorModel();
                Errmodel.ErrorLine = line;
                Errmodel.ErrorMessage = name;
                Errmodel.ErrorMethodEvent = method;
                Errmodel.ErrorPath = Path;
                Errmodel.ErrorType = exType;
                Errmodel.ErrUserName = UserName;
                error.AddError(Errmodel);
                return View();
            }
        }
    }
}
