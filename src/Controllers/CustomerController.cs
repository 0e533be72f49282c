/*
 * Serves the customer-entry pages of a parking site. Index and the GET AddCustomer copy the
 * logged-in user's name, IDs, site and designation from Session into instance fields; the GET form
 * also loads the site list, the vehicle-type list and the user's device allocation into ViewBag.
 * The POST AddCustomer runs SiteInfo again to get DEVICEID and the site type, splits the submitted
 * time range, and sends the form and session values to a save stored procedure whose first result
 * column picks the message shown. GetRateDetails returns the rates for one vehicle type as JSON.
 * Each catch block builds an ErrorModel from the last frame of the exception's stack trace and
 * passes it to ErrorController.AddError.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web;
using System.Web.Mvc;
using ParkingSystem.Models;

namespace ParkingSystem.Controllers
{
    public class CustomerController : Controller
    {
        /// <summary>
        /// Read from the "DBConnection" entry each time a controller instance is created; every
        /// database method below opens its own connection with this string.
        /// </summary>
        string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        /// <summary>
        /// These three fields are used only by the POST AddCustomer; the other methods declare
        /// locals with the same names, which hide them.
        /// </summary>
        SqlConnection DeviceCon = new SqlConnection();
        SqlCommand DeviceCommand;
        SqlDataReader dr;
        //Declare object for Connection object
        SqlConnection con = new SqlConnection();
        /// <summary>
        /// Integer form of result, parsed after the save procedure has run.
        /// </summary>
        int Result;
        int UserId;
        int SiteID;
        /// <summary>
        /// Set by SiteInfo from the first allocation row, or 0 when no row is found; the POST
        /// checks it before saving.
        /// </summary>
        int DEVICEID;
        /// <summary>
        /// Holds the first column of the last row read from the save procedure.
        /// </summary>
        string result;

        /// <summary>
        /// Filled from Session at the start of each action; MVC creates a new controller for each
        /// request by default, so these fields do not carry over between requests.
        /// </summary>
        string UserName;
        string SiteName;
        string Designation;
        #region "Load Customer Type"
        // GET: Customer
        public ActionResult Index()
        {
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                // Convert.ToInt32 returns 0 for a null session value, while ToString on a null
                // value throws.
                UserName = Session["UserName"].ToString();
                UserId = Convert.ToInt32(Session["UserID"]);
                SiteID = Convert.ToInt32(Session["SiteID"]);
                SiteName = Session["SiteName"].ToString();
                Designation = Session["Designation"].ToString();
                return View();
            }
            else
            {
                // Sends the user to the LogIn action of the UserLogin controller.
                return RedirectToAction("LogIn", "UserLogin");
            }
        }
        #endregion
        #region BindVehicleTypes & BindSiteType 

       /// <summary>
       /// Runs SP_GetvehiclesTypesName and maps each row's ID and Vehicles_Type into a
       /// CustomerModel that carries only those two values, in the order the rows come back; no
       /// rows gives an empty list.
       /// </summary>
       private List<CustomerModel> BindVehiclesTypes()
     {
            using (SqlConnection DeviceCon = new SqlConnection(strconnect))
            {
                SqlCommand DeviceCommand = new SqlCommand("SP_GetvehiclesTypesName", DeviceCon);
                DeviceCommand.CommandType = CommandType.StoredProcedure;
                List<CustomerModel> IDNameList = new List<CustomerModel>();
                SqlDataAdapter sda = new SqlDataAdapter(DeviceCommand);
                DataTable dt = new DataTable();
                DeviceCon.Open();
                sda.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    CustomerModel cs = new CustomerModel();
                    // The ID is converted through its string form, so a null or non-numeric ID
                    // throws here, and nothing in this method catches it.
                    cs.VehicesTypes_ID = Convert.ToInt32(dt.Rows[i]["ID"].ToString());
                    cs.Vehicle_Type = dt.Rows[i]["Vehicles_Type"].ToString();
                    IDNameList.Add(cs);

                }

               //Close database connection
                DeviceCon.Close();


                //return
                return IDNameList;
            }
        }

        /// <summary>
        /// Same pattern as BindVehiclesTypes, using SP_GetSiteName and the Site_ID and Site_Name
        /// columns; the view uses the result as the site dropdown.
        /// </summary>
        private List<CustomerModel> BindSiteDetails()
        {
            using (SqlConnection DeviceCon = new SqlConnection(strconnect))
            {
                SqlCommand DeviceCommand = new SqlCommand("SP_GetSiteName", DeviceCon);
                DeviceCommand.CommandType = CommandType.StoredProcedure;
                List<CustomerModel> IDNameList = new List<CustomerModel>();
                SqlDataAdapter sda = new SqlDataAdapter(DeviceCommand);
                DataTable dt = new DataTable();
                DeviceCon.Open();
                sda.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    CustomerModel cs = new CustomerModel();
                    cs.SiteID = Convert.ToInt32(dt.Rows[i]["Site_ID"].ToString());
                    cs.SiteName = dt.Rows[i]["Site_Name"].ToString();
                    IDNameList.Add(cs);


                }
                //Close database connection
                DeviceCon.Close();

                //return
                return IDNameList;
            }
        }
        #endregion
        #region UI Codes
        /// <summary>
        /// Shows an empty customer form with its dropdowns and the user's site and device details.
        /// </summary>
        [HttpGet]
        public ActionResult AddCustomer()
        {
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                UserName = Session["UserName"].ToString();
                UserId = Convert.ToInt32(Session["UserID"]);
                SiteID = Convert.ToInt32(Session["SiteID"]);
                SiteName = Session["SiteName"].ToString();
                Designation = Session["Designation"].ToString();
                // Clearing ModelState keeps earlier posted values out of the new form.
                ModelState.Clear();

                ViewBag.SitedeptList = BindSiteDetails();
                ViewBag.VehicleTypeList = BindVehiclesTypes();
                // Only the ViewBag values set by SiteInfo matter here; the DEVICEID it sets is not
                // checked in this action.
                SiteInfo(SiteID, UserId);
                return View();
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }

        #endregion 
       /// <summary>
       /// Runs SP_ViewAllocationToUSER for the given site and user and reads only the first row: it
       /// sets ViewBag.SiteName, SiteType and Device and the DEVICEID field, or sets them to null
       /// and 0 when no row comes back. Exceptions are logged and not rethrown, so callers go on
       /// with whatever DEVICEID and ViewBag already hold.
       /// </summary>
       protected void SiteInfo(int SiteID1, int UserId1)
        {
            try
            {
                using (SqlConnection DeviceCon = new SqlConnection(strconnect))
                {
                    //Pass Stored Procedure name in sqlcommand 
                    SqlCommand DeviceCommand = new SqlCommand("SP_ViewAllocationToUSER", DeviceCon);
                    DeviceCommand.CommandType = CommandType.StoredProcedure;
                    DeviceCommand.Parameters.AddWithValue("@SiteID", SiteID1);
                    DeviceCommand.Parameters.AddWithValue("@UserID", UserId1);
                    SqlDataAdapter sda = new SqlDataAdapter(DeviceCommand);
                    DataTable dt = new DataTable();
                    // SqlDataAdapter.Fill opens and closes a closed connection on its own, so the
                    // data is loaded at this point.
                    sda.Fill(dt);
                    DeviceCon.Open();
                    // If several allocations match, only the first row returned is used.
                    if (dt.Rows.Count > 0)
                    {
                        CustomerModel cs = new CustomerModel();
                        ViewBag.SiteName = dt.Rows[0]["SiteName"].ToString();
                        ViewBag.SiteType = dt.Rows[0]["SiteTypename"].ToString();
                        ViewBag.Device = dt.Rows[0]["DeviceName"].ToString();
                        // Parsed through its string form, so a null DeviceID throws and goes to
                        // the catch below.
                        DEVICEID = Convert.ToInt32(dt.Rows[0]["DeviceID"].ToString());
                    }
                    else
                    {
                        CustomerModel cs = new CustomerModel();
                        ViewBag.SiteName = null;
                        ViewBag.SiteType = null;
                        ViewBag.Device = null;
                        DEVICEID = 0;
                    }
                    DeviceCon.Close();
                }
            }
            catch (Exception e)
            {
                UserName = Session["UserName"].ToString();
                string Message = e.Message;
                // Passing true loads file and line information; GetFileName returns null and
                // GetFileLineNumber returns 0 when that information is not available.
                StackTrace CurrStackTrace = new StackTrace(e, true);
                string Path = CurrStackTrace.GetFrame(CurrStackTrace.FrameCount - 1).GetFileName();
                string MeMethodEvent = CurrStackTrace.GetFrame(CurrStackTrace.FrameCount - 1).GetMethod().ToString();
                int Line = CurrStackTrace.GetFrame(CurrStackTrace.FrameCount - 1).GetFileLineNumber();
                string Type = e.GetType().Name;
                ErrorController err = new ErrorController();
                ErrorModel ActionType = new ErrorModel();
                ActionType.ErrorLine = Line;
                ActionType.ErrorMessage = Message;
                ActionType.ErrorMethodEvent = MeMethodEvent;
                ActionType.ErrorPath = Path;
                ActionType.ErrorType = Type;
                ActionType.ErrUserName = UserName;
                // The ErrorController is created directly, not through MVC routing, and is used
                // only to store this log entry.
                err.AddError(ActionType);
            }
}

        #region POST Method

        /// <summary>
        /// Saves one customer entry against the device allocated to the logged-in user at the
        /// current site.
        /// </summary>
        [HttpPost]
        public ActionResult AddCustomer(CustomerModel customer)
        {
            // Only Designation is checked; the other session values are read further down and may
            // still be missing.
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {
                if (ModelState.IsValid)
                {
                    // The dropdown's placeholder text counts as no selection, so nothing is saved
                    // and the view is shown again with this message.
                    if (customer.CustType == "Select Customer Type")
                    {
                        ViewBag.Message = "Please Select Customer Type";
                    }
                    else
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // SiteInfo has to run before the DEVICEID check and before
                        // ViewBag.SiteType is read below, because it sets both.
                        SiteInfo(SiteID, UserId);
                        // A value of 0 means SiteInfo found no allocation row for this user and
                        // site.
                        if (DEVICEID == 0)
                        {
                            ViewBag.Message = "No Device Allocated To You At This Site";
                        }
                        else
                        using (DeviceCon = new SqlConnection(strconnect))
                    {
                        // Form fields go in as stored procedure parameters; AddWithValue infers
                        // each SQL type from the .NET value.
                        DeviceCommand = new SqlCommand("SP_SaveCustomerDetails", DeviceCon);
                        DeviceCommand.Connection = DeviceCon;
                        DeviceCommand.CommandType = CommandType.StoredProcedure;
                        DeviceCommand.Parameters.AddWithValue("@Full_Name", customer.CustomerName);
                        DeviceCommand.Parameters.AddWithValue("@Email_ID", customer.Email);
                        DeviceCommand.Parameters.AddWithValue("@Mobile_No", customer.MobileNumber);
                        DeviceCommand.Parameters.AddWithValue("@Cust_Type", customer.CustType);
                        DeviceCommand.Parameters.AddWithValue("@VehicleType", customer.Vehicle_Type);
                        DeviceCommand.Parameters.AddWithValue("@Gender", customer.Gender);
                        DeviceCommand.Parameters.AddWithValue("@Address", customer.Address);
                        DeviceCommand.Parameters.AddWithValue("@VehicleNumber", customer.VehicleNumber);
                        DeviceCommand.Parameters.AddWithValue("@Amount", customer.ParkingAmount);
                        DeviceCommand.Parameters.AddWithValue("@Rate_ID", customer.RateID);
                        // InTime holds an in and out time joined by '-': "10:00-12:00" gives
                        // intimes "10:00" and outtimes "12:00". A value with no '-' makes
                        // TimeNow[1] throw, which goes to the catch; any pieces after the second
                        // are ignored.
                        string[] TimeNow = customer.InTime.Split('-');
                        string intimes = TimeNow[0].ToString();
                        string outtimes = TimeNow[1].ToString();
                        DeviceCommand.Parameters.AddWithValue("@Intime", intimes);
                        DeviceCommand.Parameters.AddWithValue("@OutTime", outtimes);

                            // Only the exact text "FlatRate" from SiteInfo marks the entry as
                            // prepaid; any other value, or null, means not prepaid, and the posted
                            // IsPrepaid is overwritten either way.
                            string siteType = ViewBag.SiteType;
                            if (siteType == "FlatRate")
                            { customer.IsPrepaid = true; }
                            else { customer.IsPrepaid = false; }
                        DeviceCommand.Parameters.AddWithValue("@IsPrepaid", customer.IsPrepaid);
                        DeviceCommand.Parameters.AddWithValue("@Deviceid", DEVICEID);
                        DeviceCommand.Parameters.AddWithValue("@Userid", UserId);
                        DeviceCommand.Parameters.AddWithValue("@Siteid", SiteID);
                        DeviceCommand.Parameters.AddWithValue("@CreatedBy", UserName);
                        DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                        DeviceCommand.Parameters.AddWithValue("@Designation", Designation);
                        DeviceCon.Open();
                        // Every row is read, but only the first column of the last row is kept in
                        // result.
                        dr = DeviceCommand.ExecuteReader();
                        while (dr.Read())
                        {
                            result = dr[0].ToString();

                        }
                        // If the procedure returns no rows, result stays null and int.Parse
                        // throws; a reply of "1" saves, while "0" shows the duplicate message.
                        Result = int.Parse(result);
                        // Any positive value counts as saved; zero or a negative value counts as
                        // an existing record.
                        if (Result>0)
                        {
                            ViewBag.Message ="Customer Details Save Successfully";
                            // Clearing ModelState after a successful save lets the form show empty
                            // again.
                            ModelState.Clear();
                        }
                        else
                        {
                            ViewBag.Message = "Customer Details Details already Available";
                        }

                        DeviceCon.Close();
                    }
                    }
                }
                    // This runs after every branch above, so the vehicle list and the site details
                    // are present whenever the view is shown.
                    ViewBag.VehicleTypeList = BindVehiclesTypes();
                SiteInfo(SiteID, UserId);

                //Return View
                return View();
            }
            catch (Exception ex)
            {
                // Logs the failure the same way as SiteInfo and returns the view with whatever
                // ViewBag held when the exception occurred.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                StackTrace CurrStackTrace = new StackTrace(ex, true);
                string Path = CurrStackTrace.GetFrame(CurrStackTrace.FrameCount - 1).GetFileName();
                string MeMethodEvent = CurrStackTrace.GetFrame(CurrStackTrace.FrameCount - 1).GetMethod().ToString();
                int Line = CurrStackTrace.GetFrame(CurrStackTrace.FrameCount - 1).GetFileLineNumber();
                string Type = ex.GetType().Name;
                ErrorController err = new ErrorController();
                ErrorModel ActionType = new ErrorModel();
                ActionType.ErrorLine = Line;
                ActionType.ErrorMessage = Message;
                ActionType.ErrorMethodEvent = MeMethodEvent;
                ActionType.ErrorPath = Path;
                ActionType.ErrorType = Type;
                ActionType.ErrUserName = UserName;
                err.AddError(ActionType);

                return View();
            }
        }
        #endregion
        #region Vehicle Rates

        /// <summary>
        /// Returns the rate rows for one vehicle type at the current session site, as JSON for
        /// client-side calls; AllowGet is needed because MVC refuses JSON responses to GET requests
        /// by default.
        /// </summary>
        public JsonResult GetRateDetails(string VehicleType1)
        {
            try
            {
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    CustomerModel CM = new CustomerModel();
                    VehicleRateDetails VR = new VehicleRateDetails();

                    // The site is passed by its session name, not its ID, together with the
                    // vehicle type from the request.
                    List<CustomerModel> Vehiclerate = VR.RateByVehicleType(SiteName, VehicleType1);
                    return Json(Vehiclerate, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return Json(AddCustomer(), JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                // Logs the failure with the same ErrorModel steps used in the other catch blocks.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                StackTrace CurrStackTrace = new StackTrace(ex, true);
                string Path = CurrStackTrace.GetFrame(CurrStackTrace.FrameCount - 1).GetFileName();
                string MeMethodEvent = CurrStackTrace.GetFrame(CurrStackTrace.FrameCount - 1).GetMethod().ToString();
                int Line = CurrStackTrace.GetFrame(CurrStackTrace.FrameCount - 1).GetFileLineNumber();
                string Type = ex.GetType().Name;
                ErrorController err = new ErrorController();
                ErrorModel ActionType = new ErrorModel();
                ActionType.ErrorLine = Line;
                ActionType.ErrorMessage = Message;
                ActionType.ErrorMethodEvent = MeMethodEvent;
                ActionType.ErrorPath = Path;
                ActionType.ErrorType = Type;
                ActionType.ErrUserName = UserName;
                err.AddError(ActionType);
                return Json(AddCustomer(), JsonRequestBehavior.AllowGet);
            }
        }
        #endregion
    }
}
