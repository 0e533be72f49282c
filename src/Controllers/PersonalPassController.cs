/*
 * Serves the personal pass pages. Each action copies the user's name, ID, site ID and site name
 * from session into instance fields and then renders a view, or it redirects to the LogIn action
 * of UserLogin. The view and add actions also require the Admin or Manager designation. Those two
 * actions load the vehicle types from the database into ViewBag.VehicleTypeList through
 * BindVehiclesTypes, which opens its own connection on each call. Nothing is written to the
 * database here.
 */
using ParkingSystem.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Mvc;

namespace ParkingSystem.Controllers
{
    public class PersonalPassController : Controller
    {
        SqlCommand DeviceCommand;
        SqlDataReader dr;
        /// <summary>
        /// Read from the DBConnection entry in configuration each time the controller is created;
        /// each database helper builds a new connection from this string.
        /// </summary>
        private string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();
        /// <summary>
        /// UserId, SiteID, UserName and SiteName are copied from session at the start of each
        /// action and live only as long as this controller instance.
        /// </summary>
        int Result, UserId, SiteID;
        string result, UserName, SiteName;
        // GET: PersonalPass
        public ActionResult Index()
        {
            // The redirect is taken only when all five session keys are null; if any one of them
            // is set, the branch below runs and reads UserName, UserID, SiteID and SiteName from
            // session.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                UserName = Session["UserName"].ToString();
                // Convert.ToInt32 turns a null session object into 0, so a missing UserID gives 0
                // rather than an exception.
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

        public ActionResult ViewPersonalPass()
        {
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                // Designation is compared with exact, case-sensitive strings; Admin and Manager
                // take identical paths, and any other value, such as "admin", goes back to the
                // login page.
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    // Clearing the model state makes the view render from the model and ViewBag
                    // rather than from values left in ModelState.
                    ModelState.Clear();
                    ViewBag.VehicleTypeList = BindVehiclesTypes();
                    return View();
                }
                else if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    ModelState.Clear();
                    ViewBag.VehicleTypeList = BindVehiclesTypes();
                    return View();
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

        /// <summary>
        /// Runs the SP_GetvehiclesTypesName stored procedure and maps each row's ID and
        /// Vehicles_Type columns onto a new PersonalPassModel, in row order; an empty result gives
        /// an empty list. The ID passes through ToString and Convert.ToInt32, so an ID whose text
        /// is not a whole number throws FormatException.
        /// </summary>
        private List<PersonalPassModel> BindVehiclesTypes()
        {
            // This local connection shadows the con field, and the using block disposes it even if
            // Fill throws.
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                List<PersonalPassModel> list = new List<PersonalPassModel>();
                SqlDataAdapter da = new SqlDataAdapter(new SqlCommand("SP_GetvehiclesTypesName", con) { CommandType = CommandType.StoredProcedure });
                DataTable dt = new DataTable();
                con.Open();
                da.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PersonalPassModel model = new PersonalPassModel();
                    model.VehicesTypes_ID = Convert.ToInt32(dt.Rows[i]["ID"].ToString());
                    model.Vehicle_Type = dt.Rows[i]["Vehicles_Type"].ToString();
                    list.Add(model);
                }
                con.Close();
                return list;
            }
        }

        /// <summary>
        /// Uses the same session and designation checks as ViewPersonalPass and fills the same
        /// ViewBag.VehicleTypeList, so the add form lists the same vehicle types.
        /// </summary>
        public ActionResult AddPersonalPass()
        {
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    ModelState.Clear();
                    ViewBag.VehicleTypeList = BindVehiclesTypes();
                    return View();
                }
                else if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    ModelState.Clear();
                    ViewBag.VehicleTypeList = BindVehiclesTypes();
                    return View();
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
    }
}
