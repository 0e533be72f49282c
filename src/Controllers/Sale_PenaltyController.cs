/*
 * Serves the sale-penalty pages. Each action checks the session for a logged-in user, copies the
 * user and site values into controller fields, and then either returns its view or redirects to
 * the login action. AddSalePenalty also loads vehicle types from the database through
 * BindVehiclesTypes and passes them to its view via ViewBag.
 */
using ApiDbProcessor;
using Newtonsoft.Json;
using ParkingSystem.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Web;
using System.Web.Mvc;

namespace ParkingSystem.Controllers
{
    public class Sale_PenaltyController : Controller
    {
        SqlCommand DeviceCommand;
        SqlDataReader dr;
        int Result, UserId, SiteID;
        string result, UserName, SiteName;

        /// <summary>
        /// Read from the DBConnection entry in the config file when the controller is constructed;
        /// BindVehiclesTypes opens its own connection with it.
        /// </summary>
        string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();

        public ActionResult Index()
        {
            // The check passes when any one of the five session keys is set, not only when all of
            // them are; otherwise the user is redirected to UserLogin's LogIn action.
            if ((Session["UserName"] != null) || (Session["UserID"] != null) || (Session["Designation"] != null) || (Session["SiteID"] != null) || (Session["SiteName"] != null))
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
        public ActionResult ViewSalePenalty()
        {
            if ((Session["UserName"] != null) || (Session["UserID"] != null) || (Session["Designation"] != null) || (Session["SiteID"] != null) || (Session["SiteName"] != null))
            {
                UserName = Session["UserName"].ToString();
                UserId = Convert.ToInt32(Session["UserID"]);
                SiteID = Convert.ToInt32(Session["SiteID"]);
                SiteName = Session["SiteName"].ToString();
                // Clearing ModelState keeps earlier validation results from showing on the freshly
                // rendered page.
                ModelState.Clear();
                 return View();
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }

        public ActionResult AddSalePenalty()
        {
            if ((Session["UserName"] != null) || (Session["UserID"] != null) || (Session["Designation"] != null) || (Session["SiteID"] != null) || (Session["SiteName"] != null))
            {
                UserName = Session["UserName"].ToString();
                UserId = Convert.ToInt32(Session["UserID"]);
                SiteID = Convert.ToInt32(Session["SiteID"]);
                SiteName = Session["SiteName"].ToString();
                ModelState.Clear();
                // The view reads the vehicle-type list from ViewBag.VehicleTypeList, so it is
                // filled before View() is returned.
                ViewBag.VehicleTypeList = BindVehiclesTypes();
                return View();
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }

        private List<SalePenlaty> BindVehiclesTypes()
        {
            // This local connection hides the DeviceCon field; the using block disposes it even if
            // the stored procedure call throws.
            using (SqlConnection DeviceCon = new SqlConnection(strconnect))
            {
                List<SalePenlaty> lstVehicleType = new List<SalePenlaty>();
                SqlDataAdapter DA = new SqlDataAdapter(new SqlCommand("SP_GetvehiclesTypesName", DeviceCon) { CommandType = CommandType.StoredProcedure });
                DataTable dt = new DataTable();
                DeviceCon.Open();
                DA.Fill(dt);
                // Builds one SalePenlaty per returned row with only the type ID and name filled,
                // so an empty result gives an empty list; an ID stored as "3" becomes 3.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    SalePenlaty SalePenlatyobj = new SalePenlaty();
                    SalePenlatyobj.VehicesTypes_ID = Convert.ToInt32(dt.Rows[i]["ID"].ToString());
                    SalePenlatyobj.Vehicle_Type = dt.Rows[i]["Vehicles_Type"].ToString();
                    lstVehicleType.Add(SalePenlatyobj);
                }
                DeviceCon.Close();
                return lstVehicleType;
            }
        }

    }
}
