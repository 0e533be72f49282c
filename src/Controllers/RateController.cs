/*
 * Stores, lists, edits and deletes parking rate records by calling SQL Server stored procedures,
 * and supplies the JSON and partial-view lookups the rate pages use. Most actions first read the
 * login details from Session into instance fields and then branch on Designation: Admin is given
 * every site, while Manager is limited to the sites returned for the user's ID. Adding and editing
 * split on SiteType, where "FlatRate" goes to the flat-rate procedures and any other value goes to
 * the pro-rate ones, which also carry extra-hour and night-charge data. The private Bind helpers
 * and the View helpers turn DataTables into Rate lists for ViewBag dropdowns and view models.
 * Exceptions in the post and JSON actions are recorded through ErrorController.AddError before a
 * fallback result is returned.
 */
using ParkingSystem.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ParkingSystem.Controllers
{

    /// <summary>
    /// The fields below are instance state, so they are shared by every method running on the same
    /// controller object. Each action refills the user fields from Session before the stored
    /// procedure parameters read them.
    /// </summary>
    public class RateController : Controller
    {
        /// <summary>
        /// Read once when the controller is constructed. If no "DBConnection" entry exists, the
        /// indexer yields null and ToString throws, so the controller cannot be created at all.
        /// </summary>
        string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        /// <summary>
        /// DeviceCommand, dr, Result and DeviceCon are reused by the add-rate post and DeleteRate.
        /// Each using block assigns a fresh connection to DeviceCon and disposes it at the end.
        /// </summary>
        private SqlCommand DeviceCommand;
        private SqlDataReader dr;
        /// <summary>
        /// Result is the integer parsed from the text in result. The save procedures report their
        /// outcome through these two fields.
        /// </summary>
        private int Result;
        private SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();
        int UserId;
        int SiteID;
        string result;
        /// <summary>
        /// Set by the edit-rate GET action from the first lookup query, then used to choose which
        /// detail procedure runs next.
        /// </summary>
        string UserName, SiteName, Designation, Sitetypesname;
        /// <summary>
        /// count holds the number of non-space characters in a posted night-charge time string
        /// during the edit-rate post.
        /// </summary>
        int count, i;

        /// <summary>
        /// Shows the landing view for a logged-in user, otherwise redirects to UserLogin/LogIn.
        /// </summary>
        public ActionResult Index()
        {
            // The block is entered when any one of the five session keys is set. The ToString
            // calls below then also need UserName, SiteName and Designation to be non-null, or a
            // NullReferenceException is thrown.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                UserName = Session["UserName"].ToString();
                UserId = Convert.ToInt32(Session["UserID"]);
                SiteID = Convert.ToInt32(Session["SiteID"]);
                SiteName = Session["SiteName"].ToString();
                Designation = Session["Designation"].ToString();
                return View();
            }
            return RedirectToAction("LogIn", "UserLogin");
        }

        /// <summary>
        /// Prepares the blank add-rate form. Admin and Manager differ only in which site list fills
        /// the dropdown. Any other Designation falls through to the login redirect.
        /// </summary>
        public ActionResult AddRate()
        {

            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    // Clears model state so the form helpers render empty fields instead of values
                    // left over from an earlier post.
                    ModelState.Clear();
                    ViewBag.SiteList = BindSiteDetails();
                    // view BAG BIND Vehicles Types
                    ViewBag.VehicleTypeList = BindVehiclesTypes();
                    return View();
                }
                else if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    ModelState.Clear();
                    // Both keys receive the same manager site rows, each from its own database
                    // call.
                    ViewBag.SiteList1 = BindSiteDetailsByID(UserId);
                    ViewBag.SiteList = BindSiteDetailsByID(UserId);
                    // view BAG BIND Vehicles Types
                    ViewBag.VehicleTypeList = BindVehiclesTypes();
                    return View();
                }
            }
            return RedirectToAction("LogIn", "UserLogin");
        }

        /// <summary>
        /// Loads every site from SP_GetSiteName as Rate objects that carry only Site_ID and
        /// SiteName, for the admin site dropdown.
        /// </summary>
        private List<Rate> BindSiteDetails()
        {
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                List<Rate> usrlist = new List<Rate>();

                SqlDataAdapter sda = new SqlDataAdapter("SP_GetSiteName", con);
                sda.SelectCommand.CommandType = CommandType.StoredProcedure;
                DataTable dt = new DataTable();
                con.Open();
                sda.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Rate usr = new Rate();
                    // Site_ID goes through ToString and then Convert.ToInt32. A DBNull value
                    // becomes an empty string and makes the conversion throw FormatException.
                    usr.Site_ID = Convert.ToInt32(dt.Rows[i]["Site_ID"].ToString());
                    usr.SiteName = dt.Rows[i]["Site_Name"].ToString();


                    usrlist.Add(usr);
                }
                con.Close();
                return usrlist;
            }
        }

        /// <summary>
        /// Loads the vehicle types from SP_GetvehiclesTypesName. The "ID" column maps to
        /// VehicesTypes_ID and "Vehicles_Type" maps to Vehicle_Type on each Rate.
        /// </summary>
        private List<Rate> BindVehiclesTypes()
        {
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                List<Rate> usrlist = new List<Rate>();

                SqlDataAdapter sda = new SqlDataAdapter("SP_GetvehiclesTypesName", con);
                sda.SelectCommand.CommandType = CommandType.StoredProcedure;
                DataTable dt = new DataTable();
                con.Open();
                sda.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Rate usr = new Rate();
                    usr.VehicesTypes_ID = Convert.ToInt32(dt.Rows[i]["ID"].ToString());
                    usr.Vehicle_Type = dt.Rows[i]["Vehicles_Type"].ToString();
                    usrlist.Add(usr);
                }
                con.Close();
                return usrlist;
            }
        }
        /// <summary>
        /// Saves a new rate. The form's SiteType picks between SP_SaveRateDetails (flat) and
        /// SP_SaveRateDetailsProRate (pro-rate). The message in ViewBag reports saved or duplicate,
        /// and the same view is returned with its dropdowns rebuilt.
        /// </summary>
        [HttpPost]
        public ActionResult AddRate(Rate Rate)
        {
            // Without this check, the Session["Designation"].ToString() calls below would throw
            // when the session has expired.
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    if (ModelState.IsValid == true)
                    {
                        // The dropdowns post their placeholder text as a value, so matching these
                        // exact strings is how an unselected site or vehicle type is detected.
                        if (Rate.SiteName == "Please Select Site")
                        {
                            ViewBag.Message = "Please Select Site";
                        }
                        else if (Rate.Vehicle_Type == "Please Select Vehicle_Type")
                        {
                            ViewBag.Message = "Please Select Vehicle_Type";
                        }
                        else if (Rate.SiteType == "FlatRate")
                        {
                            // Session values are copied into the fields here because the audit
                            // parameters @CreatedBy, @SSitename and @Designation read them.
                            UserName = Session["UserName"].ToString();
                            UserId = Convert.ToInt32(Session["UserID"]);
                            SiteName = Session["SiteName"].ToString();
                            Designation = Session["Designation"].ToString();
                            using (DeviceCon = new SqlConnection(strconnect))
                            {
                                DeviceCommand = new SqlCommand("SP_SaveRateDetails", DeviceCon);
                                DeviceCommand.Connection = DeviceCon;
                                DeviceCommand.CommandType = CommandType.StoredProcedure;
                                // @SiteName carries the site chosen in the form. @SSitename
                                // further down carries the logged-in user's own site from Session.
                                DeviceCommand.Parameters.AddWithValue("@SiteName", Rate.SiteName);
                                DeviceCommand.Parameters.AddWithValue("@Amount", Rate.RateAmounts);
                                DeviceCommand.Parameters.AddWithValue("@Vehicle_Type", Rate.Vehicle_Type);
                                DeviceCommand.Parameters.AddWithValue("@Free_Minutes", Rate.FreeMinute);
                                DeviceCommand.Parameters.AddWithValue("@CreatedBy", UserName);
                                DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                                DeviceCommand.Parameters.AddWithValue("@Designation", Designation);
                                DeviceCon.Open();
                                // The procedure answers with a result set rather than an output
                                // parameter. The loop keeps the first column of the last row read.
                                dr = DeviceCommand.ExecuteReader();
                                while (dr.Read())
                                {
                                    result = dr[0].ToString();
                                }
                                // If the procedure returns no rows, result keeps whatever it held
                                // before. When that is still null, int.Parse throws
                                // ArgumentNullException and the catch block handles it.
                                Result = int.Parse(result);
                                // For example, a returned "1" gives Result 1 and the save message,
                                // while "0" gives the already-available message.
                                if (Result > 0)
                                {
                                    ViewBag.Message = "Flat Rate Details Save Successfully";
                                    // Clearing only after a save resets the form to blank. On the
                                    // duplicate branch, the posted values stay on screen for
                                    // correction.
                                    ModelState.Clear();
                                }
                                else
                                {
                                    ViewBag.Message = "Flat Rate Details Details already Available";
                                }
                                DeviceCon.Close();
                            }
                        }
                        else
                        {
                            UserName = Session["UserName"].ToString();
                            UserId = Convert.ToInt32(Session["UserID"]);
                            SiteName = Session["SiteName"].ToString();
                            Designation = Session["Designation"].ToString();
                            using (DeviceCon = new SqlConnection(strconnect))
                            {
                                DeviceCommand = new SqlCommand("SP_SaveRateDetailsProRate", DeviceCon);
                                DeviceCommand.Connection = DeviceCon;
                                DeviceCommand.CommandType = CommandType.StoredProcedure;
                                DeviceCommand.Parameters.AddWithValue("@SiteName", Rate.SiteName);
                                DeviceCommand.Parameters.AddWithValue("@Amount", Rate.RateAmounts);
                                DeviceCommand.Parameters.AddWithValue("@Vehicle_Type", Rate.Vehicle_Type);
                                DeviceCommand.Parameters.AddWithValue("@Free_Minutes", Rate.FreeMinute);
                                DeviceCommand.Parameters.AddWithValue("@Extra_Hour_Charge", Rate.ExtraHourCharges);
                                DeviceCommand.Parameters.AddWithValue("@Night_Charge", Rate.NightCharge);
                                // The night window is typed as one string and split on '-'. For
                                // example, "10:00 PM-06:00 AM" gives start "10:00 PM" and end
                                // "06:00 AM". Any pieces after the second are ignored. A string
                                // without '-' makes words[1] throw IndexOutOfRangeException, which
                                // ends in the catch block.
                                string[] words = Rate.StartTime.Split('-');
                                string start = words[0];
                                string end = words[1];
                                DeviceCommand.Parameters.AddWithValue("@Night_Charge_Start_Time", start);
                                DeviceCommand.Parameters.AddWithValue("@Night_Charge_End_Time", end);
                                // Only the pro-rate procedure receives the creator's numeric ID.
                                // The flat-rate call sends just the name.
                                DeviceCommand.Parameters.AddWithValue("@CreatedByID", UserId);
                                DeviceCommand.Parameters.AddWithValue("@CreatedBy", UserName);
                                DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                                DeviceCommand.Parameters.AddWithValue("@Designation", Designation);
                                DeviceCon.Open();
                                dr = DeviceCommand.ExecuteReader();
                                while (dr.Read())
                                {
                                    result = dr[0].ToString();
                                }
                                Result = int.Parse(result);
                                if (Result > 0)
                                {
                                    ViewBag.Message = "ProRate Details Save Successfully";
                                    ModelState.Clear();
                                }
                                else
                                {
                                    ViewBag.Message = "ProRate Details Details already Available";
                                    // The pro-rate branch clears model state in both outcomes,
                                    // unlike the flat-rate branch, so the duplicate case also
                                    // renders an empty form.
                                    ModelState.Clear();
                                }
                                DeviceCon.Close();
                            }
                        }
                    }
                    // ViewBag lasts only for the current request. The dropdown lists are rebuilt
                    // here after every outcome, including an invalid model, so the returned view
                    // always has its site and vehicle lists.
                    ViewBag.SiteList = BindSiteDetails();
                    // view BAG BIND Vehicles Types
                    ViewBag.VehicleTypeList = BindVehiclesTypes();
                    return View();
                }
                else if (Session["Designation"].ToString() == "Manager")
                {
                    // Follows the same steps as the Admin branch. Only the site list rebound
                    // afterwards is different.
                    if (ModelState.IsValid == true)
                    {
                        if (Rate.SiteName == "Please Select Site")
                        {
                            ViewBag.Message = "Please Select Site";
                        }
                        else if (Rate.Vehicle_Type == "Please Select Vehicle_Type")
                        {
                            ViewBag.Message = "Please Select Vehicle_Type";
                        }
                        else if (Rate.SiteType == "FlatRate")
                        {
                            UserName = Session["UserName"].ToString();
                            UserId = Convert.ToInt32(Session["UserID"]);
                            SiteName = Session["SiteName"].ToString();
                            Designation = Session["Designation"].ToString();
                            using (DeviceCon = new SqlConnection(strconnect))
                            {
                                DeviceCommand = new SqlCommand("SP_SaveRateDetails", DeviceCon);
                                DeviceCommand.Connection = DeviceCon;
                                DeviceCommand.CommandType = CommandType.StoredProcedure;
                                DeviceCommand.Parameters.AddWithValue("@SiteName", Rate.SiteName);
                                DeviceCommand.Parameters.AddWithValue("@Amount", Rate.RateAmounts);
                                DeviceCommand.Parameters.AddWithValue("@Vehicle_Type", Rate.Vehicle_Type);
                                DeviceCommand.Parameters.AddWithValue("@Free_Minutes", Rate.FreeMinute);
                                DeviceCommand.Parameters.AddWithValue("@CreatedBy", UserName);
                                DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                                DeviceCommand.Parameters.AddWithValue("@Designation", Designation);
                                DeviceCon.Open();
                                dr = DeviceCommand.ExecuteReader();
                                while (dr.Read())
                                {
                                    result = dr[0].ToString();
                                }
                                Result = int.Parse(result);
                                if (Result > 0)
                                {
                                    ViewBag.Message = "Flat Rate Details Save Successfully";
                                    ModelState.Clear();
                                }
                                else
                                {
                                    ViewBag.Message = "Flat Rate Details Details already Available";
                                }
                                DeviceCon.Close();
                            }
                        }
                        else
                        {
                            UserName = Session["UserName"].ToString();
                            UserId = Convert.ToInt32(Session["UserID"]);
                            SiteName = Session["SiteName"].ToString();
                            Designation = Session["Designation"].ToString();
                            using (DeviceCon = new SqlConnection(strconnect))
                            {
                                DeviceCommand = new SqlCommand("SP_SaveRateDetailsProRate", DeviceCon);
                                DeviceCommand.Connection = DeviceCon;
                                DeviceCommand.CommandType = CommandType.StoredProcedure;
                                DeviceCommand.Parameters.AddWithValue("@SiteName", Rate.SiteName);
                                DeviceCommand.Parameters.AddWithValue("@Amount", Rate.RateAmounts);
                                DeviceCommand.Parameters.AddWithValue("@Vehicle_Type", Rate.Vehicle_Type);
                                DeviceCommand.Parameters.AddWithValue("@Free_Minutes", Rate.FreeMinute);
                                DeviceCommand.Parameters.AddWithValue("@Extra_Hour_Charge", Rate.ExtraHourCharges);
                                DeviceCommand.Parameters.AddWithValue("@Night_Charge", Rate.NightCharge);
                                string[] words = Rate.StartTime.Split('-');
                                string start = words[0];
                                string end = words[1];
                                DeviceCommand.Parameters.AddWithValue("@Night_Charge_Start_Time", start);
                                DeviceCommand.Parameters.AddWithValue("@Night_Charge_End_Time", end);
                                DeviceCommand.Parameters.AddWithValue("@CreatedByID", UserId);
                                DeviceCommand.Parameters.AddWithValue("@CreatedBy", UserName);
                                DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                                DeviceCommand.Parameters.AddWithValue("@Designation", Designation);
                                DeviceCon.Open();
                                dr = DeviceCommand.ExecuteReader();
                                while (dr.Read())
                                {
                                    result = dr[0].ToString();
                                }
                                Result = int.Parse(result);
                                if (Result > 0)
                                {
                                    ViewBag.Message = "ProRate Details Save Successfully";
                                    ModelState.Clear();
                                }
                                else
                                {
                                    ViewBag.Message = "ProRate Details Details already Available";
                                    ModelState.Clear();
                                }
                                DeviceCon.Close();
                            }
                        }
                    }
                    // The site list is rebuilt from the session user's ID, so a Manager's dropdown
                    // shows only the sites returned for that user.
                    ViewBag.SiteList = BindSiteDetailsByID(Convert.ToInt32(Session["UserID"]));
                    // view BAG BIND Vehicles Types
                    ViewBag.VehicleTypeList = BindVehiclesTypes();
                    return View();
                }
                else {
                    // A Designation other than Admin or Manager gets no form and is sent to login.
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
            catch (Exception ex)
            {
                // Records the failure. The session user name is read again here because the
                // exception may have been thrown before the field was set.
                UserName = Session["UserName"].ToString();
                string message = ex.Message;
                // The last frame of an exception's stack trace is the outermost method it passed
                // through, which is this action. The logged file, method and line therefore point
                // here, not at the frame that threw. Without symbol files, GetFileName returns
                // null and GetFileLineNumber returns 0.
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(ex, true); //Create a stack trace from the exception.
                string fileName = st.GetFrame(st.FrameCount - 1).GetFileName();
                string methodName = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int lineNumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string type = ex.GetType().Name;
                ErrorController ErrController = new ErrorController();
                ErrorModel Help = new ErrorModel();
                Help.ErrorLine = lineNumber;
                Help.ErrorMessage = message;
                Help.ErrorMethodEvent = methodName;
                Help.ErrorPath = fileName;
                Help.ErrorType = type;
                Help.ErrUserName = UserName;
                // The error record is built field by field and handed to a new ErrorController
                // instance.
                ErrController.AddError(Help);
                // The view is returned without a model and without the dropdown lists that the
                // normal path sets.
                return View();
            }
        }
        /// <summary>
        /// Used by the form's cancel link. Admin and Manager both go back to the rate list, and
        /// anyone else goes to login.
        /// </summary>
        [HttpGet]
        public ActionResult Clear()
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            if (Session["Designation"].ToString() == "Admin")
            {
                ModelState.Clear();
                return RedirectToAction("ViewRate");
            }
            else if (Session["Designation"].ToString() == "Manager")
            {
                ModelState.Clear();
                return RedirectToAction("ViewRate");
            }else{
                return RedirectToAction("LogIn", "UserLogin");
            }
        }

        // View Rate
        public ActionResult ViewRate()
        {
            // Lists rates. Admin sees every rate from ViewALLRate. Manager sees only the rates of
            // the site ID stored in Session, along with a site dropdown for switching sites.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    ModelState.Clear();
                    return View(ViewALLRate());
                }
                else if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    ModelState.Clear();
                    // This list feeds the manager's site selector. Choosing another site refreshes
                    // the table through GetRateDetails.
                    ViewBag.SitedeptList1 = BindSiteDetailsByID(UserId);
                    // The initial table uses the session's SiteID, not a site picked on the page.
                    return View(ViewRateManager(SiteID));
                }
            }
            return RedirectToAction("LogIn", "UserLogin");


        }
        /// <summary>
        /// Returns every rate row from SP_ViewRateDetails, mapped column by column into Rate
        /// objects.
        /// </summary>
        public List<Rate> ViewALLRate()
        {
            List<Rate> usrlist = new List<Rate>();
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                SqlCommand command = new SqlCommand("SP_ViewRateDetails", con);
                command.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sda = new SqlDataAdapter(command);
                System.Data.DataTable dt = new System.Data.DataTable();
                con.Open();
                sda.Fill(dt);
                // Fill has already buffered all rows into the DataTable, so the connection can
                // close before the rows are mapped.
                con.Close();
                foreach (DataRow dr in dt.Rows)
                {
                    // Convert.ToString turns DBNull into an empty string, so the optional pro-rate
                    // columns come back empty for flat rates. Status is read twice: as a Boolean
                    // into Status1 and as text into Status. A DBNull in Status or Rate_ID makes
                    // the conversion throw.
                    usrlist.Add(new Rate
                    {
                        Rate_ID = Convert.ToInt32(dr["Rate_ID"]),
                        SiteName = Convert.ToString(dr["SiteName"]),
                        Vehicle_Type = Convert.ToString(dr["Vehicle_Type"]),
                        RateAmounts = Convert.ToString(dr["R_Amount"]),
                        SiteType = Convert.ToString(dr["SiteTypename"]),
                        ExtraHourCharges = Convert.ToString(dr["Extra_Hour_Charge"]),
                        NightCharge = Convert.ToString(dr["Night_Charge"]),
                        FreeMinute = Convert.ToString(dr["Free_Minutes"]),
                        StartTime = Convert.ToString(dr["Night_Charge_Start_Time"]),
                        EndTime = Convert.ToString(dr["Night_Charge_End_Time"]),

                        Status1 = Convert.ToBoolean(dr["Status"]),
                        Status = Convert.ToString(dr["Status"]),
                    });
                }
                return usrlist;
            }
        }
        // edit rate

        public ActionResult EditRate(int id)
        {
            // Loads one rate for editing in two queries. The first finds the rate's site type by
            // id, and the second reads its details with the flat-rate or pro-rate procedure. Admin
            // gets all sites in the dropdown, and Manager gets only the sites returned for the
            // user.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    ViewBag.SiteList = BindSiteDetails();
                    // view BAG BIND Vehicles Types
                    ViewBag.VehicleTypeList = BindVehiclesTypes();

                    var usr = new Rate();
                    // This first query exists only to learn SiteTypename, which decides which
                    // detail procedure and which set of fields apply.
                    using (SqlConnection con = new SqlConnection(strconnect))
                    {
                        SqlCommand command = new SqlCommand("SP_GetRateDetailsSiteType", con);
                        command.CommandType = CommandType.StoredProcedure;
                        SqlDataAdapter sda = new SqlDataAdapter(command);
                        command.Parameters.AddWithValue("@Rate_ID", id);
                        DataTable dt = new DataTable();
                        con.Open();
                        sda.Fill(dt);
                        // If no row matches the id, Sitetypesname is not assigned here. Its
                        // current value then decides the branch, and a null value leads to the
                        // pro-rate query.
                        if (dt.Rows.Count > 0)
                        {
                            Sitetypesname = dt.Rows[0]["SiteTypename"].ToString();

                        }
                        con.Close();
                    }
                    // Flat rates fill only the basic fields. The night-charge and extra-hour
                    // properties of usr stay null.
                    if (Sitetypesname == "FlatRate")
                    {
                        using (SqlConnection con = new SqlConnection(strconnect))
                        {
                            SqlCommand command = new SqlCommand("SP_GetRateDetailsByID", con);
                            command.CommandType = CommandType.StoredProcedure;
                            SqlDataAdapter sda = new SqlDataAdapter(command);
                            command.Parameters.AddWithValue("@Rate_ID", id);
                            DataTable dt = new DataTable();
                            con.Open();
                            sda.Fill(dt);
                            // With no matching row, the view receives a new Rate with default
                            // values, and its Rate_ID is 0.
                            if (dt.Rows.Count > 0)
                            {
                                usr.Vehicle_Type = dt.Rows[0]["Vehicle_Type"].ToString();
                                usr.RateAmounts = dt.Rows[0]["R_Amount"].ToString();
                                usr.Rate_ID = Convert.ToInt32(dt.Rows[0]["Rate_ID"].ToString());
                                usr.SiteName = dt.Rows[0]["SiteName"].ToString();
                                usr.Status = dt.Rows[0]["Status"].ToString();
                                usr.SiteType = dt.Rows[0]["SiteTypename"].ToString();
                                usr.FreeMinute = dt.Rows[0]["Free_Minutes"].ToString();
                            }
                            con.Close();
                        }
                        return View(usr);
                    }
                    else
                    {
                        using (SqlConnection con = new SqlConnection(strconnect))
                        {
                            SqlCommand command = new SqlCommand("SP_GetRateDetailsByIDProRate", con);
                            command.CommandType = CommandType.StoredProcedure;
                            SqlDataAdapter sda = new SqlDataAdapter(command);
                            command.Parameters.AddWithValue("@Rate_ID", id);
                            // The pro-rate procedure also receives the site type found by the
                            // first query.
                            command.Parameters.AddWithValue("@SiteType", Sitetypesname);
                            DataTable dt = new DataTable();
                            con.Open();
                            sda.Fill(dt);
                            if (dt.Rows.Count > 0)
                            {
                                usr.Vehicle_Type = dt.Rows[0]["Vehicle_Type"].ToString();
                                usr.RateAmounts = dt.Rows[0]["R_Amount"].ToString();
                                usr.Rate_ID = Convert.ToInt32(dt.Rows[0]["Rate_ID"].ToString());
                                usr.SiteName = dt.Rows[0]["SiteName"].ToString();
                                usr.Status = dt.Rows[0]["Status"].ToString();
                                usr.SiteType = dt.Rows[0]["SiteTypename"].ToString();
                                usr.NightCharge = dt.Rows[0]["Night_Charge"].ToString();
                                usr.FreeMinute = dt.Rows[0]["Free_Minutes"].ToString();
                                usr.ExtraHourCharges = dt.Rows[0]["Extra_Hour_Charge"].ToString();
                                usr.StartTime = dt.Rows[0]["Night_Charge_Start_Time"].ToString();
                                usr.EndTime = dt.Rows[0]["Night_Charge_End_Time"].ToString();
                            }
                            con.Close();
                        }
                        return View(usr);
                    }

                }
                else if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    // Follows the same two-query flow as the Admin branch. Only the site dropdown
                    // is limited to the manager's sites.
                    ViewBag.SiteList = BindSiteDetailsByID(UserId);
                    // view BAG BIND Vehicles Types
                    ViewBag.VehicleTypeList = BindVehiclesTypes();
                    var usr = new Rate();
                    using (SqlConnection con = new SqlConnection(strconnect))
                    {
                        SqlCommand command = new SqlCommand("SP_GetRateDetailsSiteType", con);
                        command.CommandType = CommandType.StoredProcedure;
                        SqlDataAdapter sda = new SqlDataAdapter(command);
                        command.Parameters.AddWithValue("@Rate_ID", id);
                        DataTable dt = new DataTable();
                        con.Open();
                        sda.Fill(dt);
                        if (dt.Rows.Count > 0)
                        {
                            Sitetypesname = dt.Rows[0]["SiteTypename"].ToString();

                        }
                        con.Close();
                    }
                    if (Sitetypesname == "FlatRate")
                    {
                        using (SqlConnection con = new SqlConnection(strconnect))
                        {
                            SqlCommand command = new SqlCommand("SP_GetRateDetailsByID", con);
                            command.CommandType = CommandType.StoredProcedure;
                            SqlDataAdapter sda = new SqlDataAdapter(command);
                            command.Parameters.AddWithValue("@Rate_ID", id);
                            DataTable dt = new DataTable();
                            con.Open();
                            sda.Fill(dt);
                            if (dt.Rows.Count > 0)
                            {
                                usr.Vehicle_Type = dt.Rows[0]["Vehicle_Type"].ToString();
                                usr.RateAmounts = dt.Rows[0]["R_Amount"].ToString();
                                usr.Rate_ID = Convert.ToInt32(dt.Rows[0]["Rate_ID"].ToString());
                                usr.SiteName = dt.Rows[0]["SiteName"].ToString();
                                usr.Status = dt.Rows[0]["Status"].ToString();
                                usr.SiteType = dt.Rows[0]["SiteTypename"].ToString();
                                usr.FreeMinute = dt.Rows[0]["Free_Minutes"].ToString();
                            }
                            con.Close();
                        }
                        return View(usr);
                    }
                    else
                    {
                        using (SqlConnection con = new SqlConnection(strconnect))
                        {
                            SqlCommand command = new SqlCommand("SP_GetRateDetailsByIDProRate", con);
                            command.CommandType = CommandType.StoredProcedure;
                            SqlDataAdapter sda = new SqlDataAdapter(command);
                            command.Parameters.AddWithValue("@Rate_ID", id);
                            command.Parameters.AddWithValue("@SiteType", Sitetypesname);
                            DataTable dt = new DataTable();
                            con.Open();
                            sda.Fill(dt);
                            if (dt.Rows.Count > 0)
                            {
                                usr.Vehicle_Type = dt.Rows[0]["Vehicle_Type"].ToString();
                                usr.RateAmounts = dt.Rows[0]["R_Amount"].ToString();
                                usr.Rate_ID = Convert.ToInt32(dt.Rows[0]["Rate_ID"].ToString());
                                usr.SiteName = dt.Rows[0]["SiteName"].ToString();
                                usr.Status = dt.Rows[0]["Status"].ToString();
                                usr.SiteType = dt.Rows[0]["SiteTypename"].ToString();
                                usr.NightCharge = dt.Rows[0]["Night_Charge"].ToString();
                                usr.FreeMinute = dt.Rows[0]["Free_Minutes"].ToString();
                                usr.ExtraHourCharges = dt.Rows[0]["Extra_Hour_Charge"].ToString();
                                usr.StartTime = dt.Rows[0]["Night_Charge_Start_Time"].ToString();
                                usr.EndTime = dt.Rows[0]["Night_Charge_End_Time"].ToString();
                            }
                            con.Close();
                        }
                        return View(usr);
                    }
                }
            }
            return RedirectToAction("LogIn", "UserLogin");


        }
        /// <summary>
        /// Saves an edited rate. The route id, not Rate.Rate_ID, names the row to update. On the
        /// success path the user is redirected to the list; otherwise the form view is returned
        /// with a message.
        /// </summary>
        [HttpPost]
        public ActionResult EditRate(int id, Rate Rate)
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    // When the model is invalid, none of this block runs and the view is returned
                    // without dropdown lists or a model.
                    if (ModelState.IsValid == true)
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        ViewBag.SiteList = BindSiteDetails();
                        // view BAG BIND Vehicles Types
                        ViewBag.VehicleTypeList = BindVehiclesTypes();
                        if (Rate.SiteType == "FlatRate")
                        {
                            using (SqlConnection con = new SqlConnection(strconnect))
                            {
                                SqlCommand command = new SqlCommand("SP_UpdateRateDetails", con);
                                command.Connection = con;
                                command.CommandType = CommandType.StoredProcedure;
                                command.Parameters.AddWithValue("@Rate_ID", id);
                                command.Parameters.AddWithValue("@SiteName", Rate.SiteName);
                                command.Parameters.AddWithValue("@Vehicle_Type", Rate.Vehicle_Type);
                                command.Parameters.AddWithValue("@Amount", Rate.RateAmounts);
                                command.Parameters.AddWithValue("@Free_Minutes", Rate.FreeMinute);
                                command.Parameters.AddWithValue("@status", Rate.Status);
                                command.Parameters.AddWithValue("@updateby", UserName);
                                command.Parameters.AddWithValue("@SSitename", SiteName);
                                command.Parameters.AddWithValue("@Designation", Designation);
                                con.Open();
                                // ExecuteNonQuery returns the number of rows affected, or -1 when
                                // the procedure reports no count, for example when it sets NOCOUNT
                                // on. Only a negative value leads to the redirect. A count of 0 or
                                // more shows the not-updated message.
                                if (command.ExecuteNonQuery() < 0)
                                {
                                    ViewBag.Message = "Flat Rate Details Update Successfully";
                                    return RedirectToAction("ViewRate");
                                }
                                else
                                {
                                    // This branch falls through to close the connection, and the
                                    // action ends at the View() call further down.
                                    ViewBag.Message = "Flat Rate Details Not Update Successfully";
                                }
                                con.Close();
                            }
                        }
                        else
                        {
                            using (SqlConnection con = new SqlConnection(strconnect))
                            {
                                SqlCommand command = new SqlCommand("SP_UpdateRateDetailsPro", con);
                                command.Connection = con;
                                command.CommandType = CommandType.StoredProcedure;
                                command.Parameters.AddWithValue("@Rate_ID", id);
                                command.Parameters.AddWithValue("@SiteName", Rate.SiteName);
                                command.Parameters.AddWithValue("@Vehicle_Type", Rate.Vehicle_Type);
                                command.Parameters.AddWithValue("@Amount", Rate.RateAmounts);
                                command.Parameters.AddWithValue("@Free_Minutes", Rate.FreeMinute);
                                command.Parameters.AddWithValue("@Extra_Hour_Charge", Rate.ExtraHourCharges);
                                command.Parameters.AddWithValue("@Night_Charge", Rate.NightCharge);
                                // Counts the characters of StartTime that are not spaces to decide
                                // how the night-charge window was sent. For example, a
                                // 20-character value containing two spaces counts 18.
                                string check1 = Rate.StartTime; count = 0;
                                for (int i = 0; i < check1.Length; i++)
                                {
                                    if (check1[i] != ' ')
                                        count++;
                                }
                                // With exactly 18 non-space characters, StartTime and EndTime are
                                // each parsed as separate DateTime values using the current
                                // culture. A value that cannot be parsed throws FormatException,
                                // which ends in the catch block.
                                if (count == 18)
                                {
                                    DateTime dt1 = Convert.ToDateTime(Rate.StartTime);
                                    DateTime dt2 = Convert.ToDateTime(Rate.EndTime);
                                    command.Parameters.AddWithValue("@Night_Charge_Start_Time", dt1);
                                    command.Parameters.AddWithValue("@Night_Charge_End_Time", dt2);
                                }
                                else if (count > 18)
                                {
                                    string[] words = Rate.StartTime.Split('-');
                                    string start = words[0];
                                    string end = words[1];
                                    command.Parameters.AddWithValue("@Night_Charge_Start_Time", start);
                                    command.Parameters.AddWithValue("@Night_Charge_End_Time", end);
                                }

                                // Unlike the flat-rate update, the pro-rate update also records
                                // the numeric ID of the updating user.
                                command.Parameters.AddWithValue("@updateByID", UserId);
                                command.Parameters.AddWithValue("@status", Rate.Status);
                                command.Parameters.AddWithValue("@updateby", UserName);
                                command.Parameters.AddWithValue("@SSitename", SiteName);
                                command.Parameters.AddWithValue("@Designation", Designation);
                                con.Open();
                                if (command.ExecuteNonQuery() < 0)
                                {
                                    ViewBag.Message = "Pro Rate Details Update Successfully";
                                    return RedirectToAction("ViewRate");
                                }
                                else
                                {
                                    ViewBag.Message = "Pro Rate Details Not Update Successfully";
                                }
                                con.Close();
                            }
                        }
                    }
                    return View();
                }
                else if (Session["Designation"].ToString() == "Manager")
                {
                    // Follows the same steps as the Admin branch. The dropdown sites come from the
                    // manager's own site list.
                    if (ModelState.IsValid == true)
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        ViewBag.SiteList = BindSiteDetailsByID(UserId);
                        // view BAG BIND Vehicles Types
                        ViewBag.VehicleTypeList = BindVehiclesTypes();
                        if (Rate.SiteType == "FlatRate")
                        {
                            using (SqlConnection con = new SqlConnection(strconnect))
                            {
                                SqlCommand command = new SqlCommand("SP_UpdateRateDetails", con);
                                command.Connection = con;
                                command.CommandType = CommandType.StoredProcedure;
                                command.Parameters.AddWithValue("@Rate_ID", id);
                                command.Parameters.AddWithValue("@SiteName", Rate.SiteName);
                                command.Parameters.AddWithValue("@Vehicle_Type", Rate.Vehicle_Type);
                                command.Parameters.AddWithValue("@Amount", Rate.RateAmounts);
                                command.Parameters.AddWithValue("@Free_Minutes", Rate.FreeMinute);
                                command.Parameters.AddWithValue("@status", Rate.Status);
                                command.Parameters.AddWithValue("@updateby", UserName);
                                command.Parameters.AddWithValue("@SSitename", SiteName);
                                command.Parameters.AddWithValue("@Designation", Designation);
                                con.Open();
                                if (command.ExecuteNonQuery() < 0)
                                {
                                    ViewBag.Message = "Flat Rate Details Update Successfully";
                                    return RedirectToAction("ViewRate");
                                }
                                else
                                {
                                    ViewBag.Message = "Flat Rate Details Not Update Successfully";
                                }
                                con.Close();

                            }
                        }
                        else
                        {
                            using (SqlConnection con = new SqlConnection(strconnect))
                            {
                                SqlCommand command = new SqlCommand("SP_UpdateRateDetailsPro", con);
                                command.Connection = con;
                                command.CommandType = CommandType.StoredProcedure;
                                command.Parameters.AddWithValue("@Rate_ID", id);
                                command.Parameters.AddWithValue("@SiteName", Rate.SiteName);
                                command.Parameters.AddWithValue("@Vehicle_Type", Rate.Vehicle_Type);
                                command.Parameters.AddWithValue("@Amount", Rate.RateAmounts);
                                command.Parameters.AddWithValue("@Free_Minutes", Rate.FreeMinute);
                                command.Parameters.AddWithValue("@Extra_Hour_Charge", Rate.ExtraHourCharges);
                                command.Parameters.AddWithValue("@Night_Charge", Rate.NightCharge);
                                // Uses the same non-space count as the Admin branch: exactly 18
                                // parses two DateTime values, more than 18 splits on '-', and
                                // fewer adds neither parameter.
                                string check1 = Rate.StartTime; count = 0;
                                for (int i = 0; i < check1.Length; i++)
                                {
                                    if (check1[i] != ' ')
                                        count++;
                                }
                                if (count == 18)
                                {
                                    DateTime dt1 = Convert.ToDateTime(Rate.StartTime);
                                    DateTime dt2 = Convert.ToDateTime(Rate.EndTime);
                                    command.Parameters.AddWithValue("@Night_Charge_Start_Time", dt1);
                                    command.Parameters.AddWithValue("@Night_Charge_End_Time", dt2);
                                }
                                else if (count > 18)
                                {
                                    string[] words = Rate.StartTime.Split('-');
                                    string start = words[0];
                                    string end = words[1];
                                    command.Parameters.AddWithValue("@Night_Charge_Start_Time", start);
                                    command.Parameters.AddWithValue("@Night_Charge_End_Time", end);
                                }
                                command.Parameters.AddWithValue("@updateByID", UserId);
                                command.Parameters.AddWithValue("@status", Rate.Status);
                                command.Parameters.AddWithValue("@updateby", UserName);
                                command.Parameters.AddWithValue("@SSitename", SiteName);
                                command.Parameters.AddWithValue("@Designation", Designation);
                                con.Open();
                                if (command.ExecuteNonQuery() < 0)
                                {
                                    ViewBag.Message = "Pro Rate Details Update Successfully";
                                    return RedirectToAction("ViewRate");
                                }
                                else
                                {
                                    ViewBag.Message = "Pro Rate Details Not Update Successfully";
                                }
                                con.Close();

                            }
                        }
                    }
                    return View();
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
            catch (Exception ex)
            {
                // Logs the failure the same way as the add-rate post. The frame taken is this
                // action's own, and the view is returned without a model.
                UserName = Session["UserName"].ToString();
                string message = ex.Message;
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(ex, true); //Create a stack trace from the exception.
                string fileName = st.GetFrame(st.FrameCount - 1).GetFileName();
                string methodName = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int lineNumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string type = ex.GetType().Name;
                ErrorController ErrController = new ErrorController();
                ErrorModel Help = new ErrorModel();
                Help.ErrorLine = lineNumber;
                Help.ErrorMessage = message;
                Help.ErrorMethodEvent = methodName;
                Help.ErrorPath = fileName;
                Help.ErrorType = type;
                Help.ErrUserName = UserName;
                ErrController.AddError(Help);
                return View();
            }
        }

        /// <summary>
        /// Used by the edit form's cancel link. It has the same role routing as Clear.
        /// </summary>
        public ActionResult ClearEdit()
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            if (Session["Designation"].ToString() == "Admin")
            {
                ModelState.Clear();
                return RedirectToAction("ViewRate");
            }
            else if (Session["Designation"].ToString() == "Manager")
            {
                ModelState.Clear();
                return RedirectToAction("ViewRate");
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }

        // Delete Rate
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteRate(int id)
        {
            // Deletes a rate by id. The ValidateAntiForgeryToken attribute rejects the request
            // before this body runs unless it carries a matching antiforgery token. Only Admin
            // reaches the procedure, and every other Designation, including Manager, is redirected
            // to login.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                try
                {
                    if (Session["Designation"].ToString() == "Admin")
                    {
                        // The only bound argument is the int id, so this check fails only when the
                        // id could not be bound.
                        if (ModelState.IsValid == true)
                        {
                            UserName = Session["UserName"].ToString();
                            UserId = Convert.ToInt32(Session["UserID"]);
                            SiteName = Session["SiteName"].ToString();
                            Designation = Session["Designation"].ToString();
                            // The audit parameters pass the deleting user's name, site and
                            // designation alongside the rate id.
                            using (DeviceCon = new SqlConnection(strconnect))
                            {
                                DeviceCommand = new SqlCommand("SP_DeleteRateDetails", DeviceCon);
                                DeviceCommand.Connection = DeviceCon;
                                DeviceCommand.CommandType = CommandType.StoredProcedure;
                                DeviceCommand.Parameters.AddWithValue("@Rate_ID", id);
                                DeviceCommand.Parameters.AddWithValue("@updateby", UserName);
                                DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                                DeviceCommand.Parameters.AddWithValue("@Designation", Designation);
                                DeviceCon.Open();
                                // This uses the same negative-result convention as the updates: -1
                                // selects the success message, and any row count selects the
                                // failure one.
                                if (DeviceCommand.ExecuteNonQuery() < 0)
                                {
                                    ViewBag.Message = "Rate Details Delete Successfully";
                                }
                                else
                                {
                                    ViewBag.Message = "Rate Details  NOT Delete Successfully";
                                }
                                DeviceCon.Close();
                                ModelState.Clear();
                            }
                        }
                        // Whatever happens with the model check, the user is returned to the rate
                        // list.
                        return RedirectToAction("ViewRate");
                    }
                    else
                    {
                        return RedirectToAction("LogIn", "UserLogin");
                    }
                }
                catch (Exception ex)
                {
                    UserName = Session["UserName"].ToString();
                    string message = ex.Message;
                    System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(ex, true); //Create a stack trace from the exception.
                    string fileName = st.GetFrame(st.FrameCount - 1).GetFileName();
                    string methodName = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                    int lineNumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                    string type = ex.GetType().Name;
                    ErrorController ErrController = new ErrorController();
                    ErrorModel Help = new ErrorModel();
                    Help.ErrorLine = lineNumber;
                    Help.ErrorMessage = message;
                    Help.ErrorMethodEvent = methodName;
                    Help.ErrorPath = fileName;
                    Help.ErrorType = type;
                    Help.ErrUserName = UserName;
                    ErrController.AddError(Help);
                    return View();
                }
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }

        // Get Site Type
        public JsonResult GetSiteType(string Sitename1)
        {
            // Returns, as JSON, the site-type data for a site name chosen in the add or edit form.
            // Both the missing-session path and the error path return the serialized result of the
            // parameterless AddRate action instead.
            try
            {
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    var usr = new Rate();
                    RateDetails rates = new RateDetails();
                    // The posted site name goes to RateDetails.SiteTypeByID, and the returned list
                    // is sent as JSON. AllowGet lets a GET request receive it.
                    List<Rate> Listsites = rates.SiteTypeByID(Sitename1);
                    return Json(Listsites, JsonRequestBehavior.AllowGet);
                }
                // Reached only when all five session keys are missing. The parameterless AddRate
                // then returns its login redirect, and that result object is what gets serialized.
                return Json(AddRate(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                UserName = Session["UserName"].ToString();
                string message = ex.Message;
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(ex, true); //Create a stack trace from the exception.
                string fileName = st.GetFrame(st.FrameCount - 1).GetFileName();
                string methodName = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int lineNumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string type = ex.GetType().Name;
                ErrorController ErrController = new ErrorController();
                ErrorModel Help = new ErrorModel();
                Help.ErrorLine = lineNumber;
                Help.ErrorMessage = message;
                Help.ErrorMethodEvent = methodName;
                Help.ErrorPath = fileName;
                Help.ErrorType = type;
                Help.ErrUserName = UserName;
                ErrController.AddError(Help);
                // After logging, the same fallback as the missing-session path is returned, so the
                // caller still gets a JSON response.
                return Json(AddRate(), JsonRequestBehavior.AllowGet);
            }

        }
        /// <summary>
        /// Returns the sites linked to one user ID from SP_GetSiteNameByUserID, as Rate objects
        /// carrying Site_ID and SiteName. The Manager branches use it for every dropdown and for
        /// the site check in GetRateDetails.
        /// </summary>
        public List<Rate> BindSiteDetailsByID(int UserID)
        {
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                List<Rate> usrlist = new List<Rate>();
                SqlCommand command = new SqlCommand("SP_GetSiteNameByUserID", con);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@UserID ", UserID);
                SqlDataAdapter sda = new SqlDataAdapter(command);
                DataTable dt = new DataTable();
                con.Open();
                sda.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Rate usr = new Rate();
                    usr.Site_ID = Convert.ToInt32(dt.Rows[i]["Site_ID"].ToString());
                    usr.SiteName = dt.Rows[i]["Site_Name"].ToString();
                    usrlist.Add(usr);
                }
                con.Close();
                return usrlist;
            }
        }

        //View Rate Manager
        public List<Rate> ViewRateManager(int Siteid)
        {
            // Returns the rates of one site from SP_ViewRateDetailsManager. The row mapping
            // matches ViewALLRate, including the two readings of Status.
            List<Rate> usrlist = new List<Rate>();
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                SqlCommand command = new SqlCommand("SP_ViewRateDetailsManager", con);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@SiteID", Siteid);
                SqlDataAdapter sda = new SqlDataAdapter(command);
                System.Data.DataTable dt = new System.Data.DataTable();
                con.Open();
                sda.Fill(dt);
                con.Close();
                foreach (DataRow dr in dt.Rows)
                {
                    usrlist.Add(new Rate
                    {
                        Rate_ID = Convert.ToInt32(dr["Rate_ID"]),
                        SiteName = Convert.ToString(dr["SiteName"]),
                        Vehicle_Type = Convert.ToString(dr["Vehicle_Type"]),
                        RateAmounts = Convert.ToString(dr["R_Amount"]),
                        SiteType = Convert.ToString(dr["SiteTypename"]),
                        ExtraHourCharges = Convert.ToString(dr["Extra_Hour_Charge"]),
                        NightCharge = Convert.ToString(dr["Night_Charge"]),
                        FreeMinute = Convert.ToString(dr["Free_Minutes"]),
                        StartTime = Convert.ToString(dr["Night_Charge_Start_Time"]),
                        EndTime = Convert.ToString(dr["Night_Charge_End_Time"]),

                        Status1 = Convert.ToBoolean(dr["Status"]),
                        Status = Convert.ToString(dr["Status"]),

                    });
                }
                return usrlist;
            }
        }

        /// <summary>
        /// Refreshes the manager's rate table for a site picked on the page and renders the
        /// _GetRateDetails partial. The other result paths return the ViewRate partial with no rate
        /// data.
        /// </summary>
        public PartialViewResult GetRateDetails(int SiteID1)
        {
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    // The manager's site list is loaded here, checked against below, and also
                    // placed in ViewBag for the partial's selector.
                    List<Rate> managerSites = BindSiteDetailsByID(UserId);
                    ViewBag.SitedeptList1 = managerSites;
                    ViewBag.SitedeptList = BindSiteDetailsByID(UserId);
                    // Rates are loaded only when the requested site is one of this manager's
                    // sites. For example, with sites 3 and 7 assigned, a request for 5 gets an
                    // empty list, while 7 gets that site's rates.
                    if (managerSites.Any(s => s.Site_ID == SiteID1))
                    {
                        ViewBag.RateList = ViewRateManager(SiteID1);
                    }
                    else
                    {
                        ViewBag.RateList = new List<Rate>();
                    }
                    // The partial reads its rows from ViewBag.RateList rather than from a model.
                    return PartialView("_GetRateDetails");
                }
                else
                {
                    // Admin and other designations get the ViewRate partial with no rate list set.
                    return PartialView("ViewRate");
                }
            }
            else
            {
                return PartialView("ViewRate");
            }
        }
    }
}
