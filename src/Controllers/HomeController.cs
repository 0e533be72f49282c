/*
 * Serves the home, about and contact pages. Index renders its view only when the session holds
 * login data, copying the user, site and email values into instance fields first. Otherwise it
 * redirects to the LogIn action of UserLogin. About and Contact set a ViewBag message and render
 * their views with no session check.
 */
using System;
using ParkingSystem.Models;
using System.Configuration;
using System.Data.SqlClient;
using System.Web;
using System.Web.Mvc;
namespace ParkingSystem.Controllers
{
    public class HomeController : Controller
    {
        SqlCommand DeviceCommand;
        SqlDataReader dr;
        int Result;
        int UserId;
        int SiteID;
        string result;
        string UserName;
        string SiteName;
        string Email;
        public ActionResult Index()
        {
            // Uses OR, so the view path is taken as soon as any one of the six session keys is
            // present.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null ||  Session["SiteID"] != null || Session["SiteName"] != null || Session["EmailID"] != null)
            {
                UserName = Session["UserName"].ToString();
                // Convert.ToInt32 yields 0 for a missing (null) session value instead of throwing,
                // so an absent UserID or SiteID becomes 0.
                UserId = Convert.ToInt32(Session["UserID"]);
                SiteID = Convert.ToInt32(Session["SiteID"]);
                SiteName = Session["SiteName"].ToString();
                Email = Session["EmailID"].ToString();
                return View();
            }
            else
            {
                // Sends the request to the login page.
                return RedirectToAction("LogIn", "UserLogin");
            }
        }
        /// <summary>
        /// Read from configuration each time a controller instance is constructed, before any
        /// action runs.
        /// </summary>
        string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();

        public ActionResult About()
        {
            ViewBag.Message = "Your application description page.";

            return View();
        }

        public ActionResult Contact()
        {
            ViewBag.Message = "Your contact page.";

            return View();
        }
    }
}
