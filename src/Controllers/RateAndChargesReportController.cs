/*
 * Serves the rate and charges report page. The report action copies user and site details from
 * session into instance fields. It then fills ViewBag.SiteNameList and ViewBag.VehicleTypeList
 * with sites and vehicle types read through two stored procedures. The session check redirects to
 * the LogIn action of UserLogin only when every session key is null. If the report action throws,
 * the exception is turned into an ErrorModel holding the message, type, method, file and line,
 * passed to ErrorController.AddError, and answered with the plain view.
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
    public class RateAndChargesReportController : Controller
    {
        SqlCommand DeviceCommand;
        SqlDataReader dr;
        private string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();
        int Result, UserId, SiteID;
        string result, UserName, SiteName, Designation;

        /// <summary>
        /// Runs SP_GetSiteName and builds one ReportModel per row from its Site_ID and Site_Name
        /// columns, in row order; an empty result gives an empty list, and a Site_ID whose text is
        /// not a whole number throws FormatException.
        /// </summary>
        private List<ReportModel> BindSiteDetails()
        {
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                List<ReportModel> list = new List<ReportModel>();
                SqlDataAdapter da = new SqlDataAdapter(new SqlCommand("SP_GetSiteName", con) { CommandType = CommandType.StoredProcedure });
                DataTable dt = new DataTable();
                con.Open();
                da.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ReportModel model = new ReportModel();
                    model.Site_ID = Convert.ToInt32(dt.Rows[i]["Site_ID"].ToString());
                    model.SiteName = dt.Rows[i]["Site_Name"].ToString();
                    list.Add(model);
                }
                con.Close();
                return list;
            }
        }

        /// <summary>
        /// Runs SP_GetvehiclesTypesName and maps each row's ID and Vehicles_Type onto a
        /// ReportModel, one per record, opening and disposing its own connection.
        /// </summary>
        private List<ReportModel> BindVehiclesTypes()
        {
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                List<ReportModel> list = new List<ReportModel>();
                SqlDataAdapter da = new SqlDataAdapter(new SqlCommand("SP_GetvehiclesTypesName", con) { CommandType = CommandType.StoredProcedure });
                DataTable dt = new DataTable();
                con.Open();
                da.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ReportModel model = new ReportModel();
                    model.VehicesTypes_ID = Convert.ToInt32(dt.Rows[i]["ID"].ToString());
                    model.Vehicle_Type = dt.Rows[i]["Vehicles_Type"].ToString();
                    list.Add(model);
                }
                con.Close();
                return list;
            }
        }
        public ActionResult Index()
        {
            // Index loads no lists; it only stores the session values and renders the view.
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

        public ActionResult ViewRateAndChargesReport()
        {
            try
            {
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    RateAndChargesReportController model = new RateAndChargesReportController();
                    // Both lists are loaded before ModelState is cleared; if either query throws,
                    // the catch block renders the view without them.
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
                UserName = Session["UserName"].ToString();
                //Error Logging
                string errorMsg = ex.Message;
                // Passing true asks for file and line information, which exists only when debug
                // symbols are deployed; without them the file name is null and the line is 0.
                StackTrace st = new StackTrace(ex, true);
                // In an exception's trace the last frame is the outermost method the exception
                // passed through, and here that is this catching action. The logged location is
                // therefore this method, not the throw point inside a helper.
                string file = st.GetFrame(st.FrameCount - 1).GetFileName();
                string functionName = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string TypeName = ex.GetType().Name;
                ErrorController er = new ErrorController();
                ErrorModel ss = new ErrorModel();
                ss.ErrorLine = line;
                ss.ErrorMessage = errorMsg;
                ss.ErrorMethodEvent = functionName;
                ss.ErrorPath = file;
                ss.ErrorType = TypeName;
                ss.ErrUserName = UserName;
                // The error is saved through a new ErrorController instance created directly,
                // outside MVC's request pipeline.
                er.AddError(ss);
                // After logging, the action answers with the view rather than an error page,
                // though the site and vehicle lists may be unset.
                return View();
            }
        }
    }
}
