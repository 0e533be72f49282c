/*
 * Manages parking pass definitions for signed-in Admin and Manager users: listing, adding, editing
 * and deleting passes through stored procedures. Each action copies the user's identity from
 * Session into instance fields and then branches on Designation. Admins work with every site,
 * while Managers get only their own sites from BindSiteDetailsByID. Manager edits and deletes must
 * pass ManagerOwnsPass, which reads the UserId field, so that field has to be set first. Add and
 * edit turn the chosen validity into a day count and refill the site and vehicle dropdowns in
 * ViewBag before showing the form, and the three post actions report exceptions as an ErrorModel
 * handed to ErrorController.AddError.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web;
using System.Web.Mvc;
using ParkingSystem.Models;

namespace ParkingSystem.Controllers
{
    /// <summary>
    /// Each action reads its own Session values and opens its own SqlConnection, so the instance
    /// fields below only carry values between steps of a single action, such as from the Session
    /// reads to a stored procedure parameter or to ManagerOwnsPass.
    /// </summary>
    public class SettingPassController : Controller
    {
        /// <summary>
        /// The connection string is read from the "DBConnection" entry when the controller is
        /// built, and each query below creates a fresh SqlConnection from it rather than reusing
        /// one.
        /// </summary>
        string strconnect = System.Configuration.ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        /// <summary>
        /// AddPass POST and DeletePass reassign DeviceCon and DeviceCommand inside a using block,
        /// so the connection is disposed when that block ends even if the procedure throws.
        /// </summary>
        private SqlConnection DeviceCon = new SqlConnection();
        private SqlCommand DeviceCommand;
        SqlConnection con = new SqlConnection();
        /// <summary>
        /// The reader over SP_SavePassDetails output; result keeps the first column of the last row
        /// it returns, and Result is that text parsed to an int to pick the message.
        /// </summary>
        private SqlDataReader dr;
        private int Result;
        /// <summary>
        /// UserId, SiteID, UserName, SiteName and Designation are copied from Session at the start
        /// of an action; ManagerOwnsPass reads UserId, so every caller assigns it before the check.
        /// </summary>
        private int UserId;
        private int SiteID;
        private string result;
        private string UserName;
        private string SiteName;
        private string Designation;


        /// <summary>
        /// Shows the pass landing page after copying the session identity into the fields,
        /// otherwise sends the user to the login action.
        /// </summary>
        public ActionResult Index()
        {
            if ((Session["UserName"] != null) || (Session["UserID"] != null) || (Session["Designation"] != null) || (Session["SiteID"] != null) || (Session["SiteName"] != null))
            {
                UserName = Session["UserName"].ToString();
                // Convert.ToInt32 on an object accepts a boxed number or numeric string, and turns
                // a missing (null) session value into 0 rather than throwing.
                UserId = Convert.ToInt32(Session["UserID"]);
                SiteID = Convert.ToInt32(Session["SiteID"]);
                SiteName = Session["SiteName"].ToString();
                Designation = Session["Designation"].ToString();


                return View();
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }
        /// <summary>
        /// The pass list depends on role: Admin gets every pass, Manager gets the passes of the
        /// session site plus a picker of their own sites; any other designation is sent to login.
        /// </summary>
        public ActionResult ViewPass()
        {
            if ((Session["UserName"] != null) || (Session["UserID"] != null) || (Session["Designation"] != null) || (Session["SiteID"] != null) || (Session["SiteName"] != null))
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();

                    ModelState.Clear();
                    // ViewALLPass calls SP_ViewPassDetails with no filter, so the admin table
                    // holds passes from all sites.
                    return View(ViewALLPass());
                }
                else if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();

                    ModelState.Clear();
                    // SitedeptList1 is the manager's own site list for the site picker;
                    // GetPassDetails fills the same key when the manager switches site.
                    ViewBag.SitedeptList1 = BindSiteDetailsByID(UserId);
                    // The first list a manager sees is limited to the SiteID stored in Session,
                    // not to every site in SitedeptList1.
                    return View(ViewPassManager(SiteID));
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
        /// Loads every pass into a disconnected DataTable and maps each row to one PassModel.
        /// Status is read twice: as a bool into Status1 and as text into Status. A NULL Status
        /// makes Convert.ToBoolean throw InvalidCastException, while Convert.ToString turns it into
        /// an empty string.
        /// </summary>
        public List<PassModel> ViewALLPass()
        {

            List<PassModel> ModelPass = new List<PassModel>();
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                SqlCommand cmd = new SqlCommand("SP_ViewPassDetails", con);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                // The connection is only needed for Fill; the DataTable keeps the rows, so the
                // mapping loop below runs after the connection is closed.
                con.Open();
                sda.Fill(dt);
                con.Close();
                foreach (DataRow dr in dt.Rows)
                {
                    // Column names are read from SP_ViewPassDetails output, and Pass_Type feeds
                    // Pass_Name, so a renamed column in the procedure breaks this mapping at run
                    // time.
                    ModelPass.Add(new PassModel
                    {
                        Pass_ID = Convert.ToInt32(dr["Pass_ID"]),
                        Pass_Name = Convert.ToString(dr["Pass_Type"]),
                        SiteNames = Convert.ToString(dr["SiteName"]),
                        Vehicle_Type = Convert.ToString(dr["Vehicle_Type"]),
                        Pass_Validity = Convert.ToString(dr["Validity"]),
                        Pass_Validity_Days = Convert.ToString(dr["ValidityDays"]),
                        Amount = Convert.ToString(dr["Amount"]),
                        Status1 = Convert.ToBoolean(dr["Status"]),
                        Status = Convert.ToString(dr["Status"]),


                    });
                }
            }
            return ModelPass;
        }

        /// <summary>
        /// Shows the empty add form. Admins get every site from BindSiteDetails, Managers only the
        /// sites linked to their user id, and both get the full vehicle type list.
        /// </summary>
        public ActionResult AddPass()
        {
            if ((Session["UserName"] != null) || (Session["UserID"] != null) || (Session["Designation"] != null) || (Session["SiteID"] != null) || (Session["SiteName"] != null))
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();

                    ModelState.Clear();

                    ViewBag.SitedeptList = BindSiteDetails();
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

                    ViewBag.SitedeptList = BindSiteDetailsByID(UserId);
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
        /// Returns every site from SP_GetSiteName as PassModel items that carry only Site_ID and
        /// SiteNames, for the site dropdown. Site_ID passes through ToString before
        /// Convert.ToInt32, so a NULL id becomes "" and throws FormatException.
        /// </summary>
        private List<PassModel> BindSiteDetails()
        {
            using (SqlConnection cn = new SqlConnection(strconnect))
            {
                List<PassModel> modelDD = new List<PassModel>();
                SqlCommand cmd1 = new SqlCommand("SP_GetSiteName", cn);
                cmd1.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter dd = new SqlDataAdapter(cmd1);
                DataTable dt = new DataTable();
                cn.Open();
                dd.Fill(dt);
                // One PassModel per row, in the order the procedure returns them; an empty result
                // gives an empty list.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PassModel objDg = new PassModel();
                    objDg.Site_ID = Convert.ToInt32(dt.Rows[i]["Site_ID"].ToString());
                    objDg.SiteNames = dt.Rows[i]["Site_Name"].ToString();
                    modelDD.Add(objDg);
                }
                cn.Close();
                return modelDD;
            }
        }

        /// <summary>
        /// Returns every vehicle type from SP_GetvehiclesTypesName, mapping column ID to
        /// VehicesTypes_ID and column Vehicles_Type to Vehicle_Type, for the vehicle dropdown.
        /// </summary>
        private List<PassModel> BindVehiclesTypes()
        {
            using (SqlConnection cn = new SqlConnection(strconnect))
            {
                List<PassModel> modelDD = new List<PassModel>();
                SqlCommand cmd1 = new SqlCommand("SP_GetvehiclesTypesName", cn);
                cmd1.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter dd = new SqlDataAdapter(cmd1);
                DataTable dt = new DataTable();
                cn.Open();
                dd.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PassModel objDg = new PassModel();
                    objDg.VehicesTypes_ID = Convert.ToInt32(dt.Rows[i]["ID"].ToString());
                    objDg.Vehicle_Type = dt.Rows[i]["Vehicles_Type"].ToString();
                    modelDD.Add(objDg);
                }
                cn.Close();
                return modelDD;
            }
        }

        /// <summary>
        /// Saves a new pass. Only a null Designation is checked before the role branch, and both
        /// roles run the same checks and insert; they differ in which site list is reloaded for the
        /// returned form.
        /// </summary>
        [HttpPost]
        public ActionResult AddPass(PassModel Pass)
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    if (ModelState.IsValid)
                    {
                        // Only the first failing check sets a message, in the order site, vehicle,
                        // validity. For example, a post with the site placeholder and
                        // VehicesTypes_ID 0 shows only "Please Select Site For Pass". The
                        // placeholder tests are exact, case-sensitive string comparisons.
                        if (Pass.SiteNames == "Please Select Site")
                        {
                            ViewBag.Message = "Please Select Site For Pass";
                        }
                        else if (Pass.VehicesTypes_ID == 0)
                        {
                            // A VehicesTypes_ID of 0 is treated as no vehicle type chosen.
                            ViewBag.Message = "Please Select Vehicle Type For Pass";
                        }
                        else if (Pass.Pass_Validity == "Select Pass Validity")
                        {
                            ViewBag.Message = "Please Select Validity For Pass";
                        }
                        else
                        {
                            // SiteID is not refreshed here. The session SiteName goes out as
                            // @SSitename and is separate from the pass's own @SiteName taken from
                            // the form.
                            UserName = Session["UserName"].ToString();
                            UserId = Convert.ToInt32(Session["UserID"]);
                            SiteName = Session["SiteName"].ToString();
                            Designation = Session["Designation"].ToString();

                            using (DeviceCon = new SqlConnection(strconnect))
                            {
                                // Validity text becomes a day count: "Monthly" gives "30",
                                // "Quarterly" gives "90", and any other text gives "365". The days
                                // are stored as strings, like the other pass fields.
                                if (Pass.Pass_Validity == "Monthly")
                                {
                                    Pass.Pass_Validity_Days = "30";
                                }
                                else if (Pass.Pass_Validity == "Quarterly")
                                {
                                    Pass.Pass_Validity_Days = "90";
                                }
                                else
                                {
                                    Pass.Pass_Validity_Days = "365";
                                }
                                // Every value is passed as a string parameter through
                                // AddWithValue, including Amount and ValidityDays; the procedure
                                // does any conversion.
                                DeviceCommand = new SqlCommand("SP_SavePassDetails", DeviceCon);
                                DeviceCommand.Connection = DeviceCon;
                                DeviceCommand.CommandType = CommandType.StoredProcedure;
                                DeviceCommand.Parameters.AddWithValue("@Pass_Type", Pass.Pass_Name);
                                DeviceCommand.Parameters.AddWithValue("@SiteName", Convert.ToString(Pass.SiteNames));
                                DeviceCommand.Parameters.AddWithValue("@Vehicle_Type", Convert.ToString(Pass.Vehicle_Type));
                                DeviceCommand.Parameters.AddWithValue("@Validity", Convert.ToString(Pass.Pass_Validity));
                                DeviceCommand.Parameters.AddWithValue("@ValidityDays", Convert.ToString(Pass.Pass_Validity_Days));
                                DeviceCommand.Parameters.AddWithValue("@Amount", Convert.ToString(Pass.Amount));
                                DeviceCommand.Parameters.AddWithValue("@CreatedBy", UserName);
                                DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                                DeviceCommand.Parameters.AddWithValue("@Designation", Designation);

                                DeviceCon.Open();
                                // Only the first column of the last row read is kept in result. If
                                // the procedure returns no rows, result stays null, int.Parse
                                // throws ArgumentNullException and control goes to the catch
                                // block; non-numeric text throws FormatException the same way.
                                dr = DeviceCommand.ExecuteReader();
                                while (dr.Read())
                                {
                                    result = dr[0].ToString();
                                }
                                Result = int.Parse(result);
                                // A positive value from SP_SavePassDetails counts as saved; zero
                                // or a negative value shows the "already Available" message and
                                // keeps the posted values in the form.
                                if (Result > 0)
                                {
                                    ViewBag.Message = "Pass Details Save Successfully";
                                    // Clearing ModelState after a save makes the returned form
                                    // render empty fields, because MVC helpers prefer posted
                                    // ModelState values over the model.
                                    ModelState.Clear();
                                }
                                else
                                {
                                    ViewBag.Message = "Pass Details Details already Available";
                                }
                                DeviceCon.Close();
                            }
                        }
                    }
                    // ViewBag lasts only for this request, so both dropdowns are rebuilt for every
                    // outcome; otherwise the returned form would have no lists to render.
                    ViewBag.SitedeptList = BindSiteDetails();
                    ViewBag.VehicleTypeList = BindVehiclesTypes();
                    return View();
                }
                else if (Session["Designation"].ToString() == "Manager")
                {
                    // Same checks, validity mapping and SP_SavePassDetails call as the Admin
                    // branch above.
                    if (ModelState.IsValid)
                    {
                        if (Pass.SiteNames == "Please Select Site")
                        {
                            ViewBag.Message = "Please Select Site For Pass";
                        }
                        else if (Pass.VehicesTypes_ID == 0)
                        {
                            ViewBag.Message = "Please Select Vehicle Type For Pass";
                        }
                        else if (Pass.Pass_Validity == "Select Pass Validity")
                        {
                            ViewBag.Message = "Please Select Validity For Pass";
                        }
                        else
                        {
                            UserName = Session["UserName"].ToString();
                            UserId = Convert.ToInt32(Session["UserID"]);
                            SiteName = Session["SiteName"].ToString();
                            Designation = Session["Designation"].ToString();

                            using (DeviceCon = new SqlConnection(strconnect))
                            {
                                if (Pass.Pass_Validity == "Monthly")
                                {
                                    Pass.Pass_Validity_Days = "30";
                                }
                                else if (Pass.Pass_Validity == "Quarterly")
                                {
                                    Pass.Pass_Validity_Days = "90";
                                }
                                else
                                {
                                    Pass.Pass_Validity_Days = "365";
                                }
                                DeviceCommand = new SqlCommand("SP_SavePassDetails", DeviceCon);
                                DeviceCommand.Connection = DeviceCon;
                                DeviceCommand.CommandType = CommandType.StoredProcedure;
                                DeviceCommand.Parameters.AddWithValue("@Pass_Type", Pass.Pass_Name);
                                DeviceCommand.Parameters.AddWithValue("@SiteName", Convert.ToString(Pass.SiteNames));
                                DeviceCommand.Parameters.AddWithValue("@Vehicle_Type", Convert.ToString(Pass.Vehicle_Type));
                                DeviceCommand.Parameters.AddWithValue("@Validity", Convert.ToString(Pass.Pass_Validity));
                                DeviceCommand.Parameters.AddWithValue("@ValidityDays", Convert.ToString(Pass.Pass_Validity_Days));
                                DeviceCommand.Parameters.AddWithValue("@Amount", Convert.ToString(Pass.Amount));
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
                                    ViewBag.Message = "Pass Details Save Successfully";
                                    ModelState.Clear();
                                }
                                else
                                {
                                    ViewBag.Message = "Pass Details Details already Available";
                                }
                                DeviceCon.Close();
                            }
                        }
                    }
                    // Managers get back only their own sites in the dropdown, through
                    // BindSiteDetailsByID with the UserId field.
                    ViewBag.SitedeptList = BindSiteDetailsByID(UserId);
                    ViewBag.VehicleTypeList = BindVehiclesTypes();
                    return View();
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
            catch (Exception ex)
            {
                // The catch block records the failure and then returns the form view.
                // Session["UserName"] supplies the user named in the error record.
                UserName = Session["UserName"].ToString();

                string errorMessage = ex.Message;
                // Passing true asks for file and line data, which StackTrace can fill only when
                // symbol files are present; without them GetFileName returns null and
                // GetFileLineNumber returns 0.
                StackTrace st = new StackTrace(ex, true);
                // FrameCount - 1 picks the last frame in the exception's trace, the one furthest
                // from where it was thrown, which here is the action that caught it.
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                string ErroMethod = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int Errorline = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string errorType = ex.GetType().Name;
                // A new ErrorController is built just to reach AddError; the ErrorModel below
                // carries the message, method, path, line, exception type name and user name.
                ErrorController erro = new ErrorController();

                ErrorModel error = new ErrorModel();
                error.ErrorLine = Errorline;
                error.ErrorMessage = errorMessage;
                error.ErrorMethodEvent = ErroMethod;
                error.ErrorPath = Path;
                error.ErrorType = errorType;
                error.ErrUserName = UserName;
                erro.AddError(error);
                return View();
            }
        }

        /// <summary>
        /// Lets Admin and Manager drop the form and return to the pass list; any other designation
        /// goes to login.
        /// </summary>
        [HttpGet]
        public ActionResult Clear() //clear the view
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");

            if ((Session["Designation"].ToString() == "Admin") || (Session["Designation"].ToString() == "Manager"))
            {
                ModelState.Clear();
                return RedirectToAction("ViewPass");
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }
        /// <summary>
        /// Loads one pass into the edit form. Admins may open any id; Managers are redirected to
        /// the list unless ManagerOwnsPass accepts the id. If no row matches, an empty PassModel is
        /// shown with Pass_ID 0.
        /// </summary>
        public ActionResult EditPass(int id)
        {
            if ((Session["UserName"] != null) || (Session["UserID"] != null) || (Session["Designation"] != null) || (Session["SiteID"] != null) || (Session["SiteName"] != null))
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();

                    PassModel Pass = new PassModel();
                    using (SqlConnection con = new SqlConnection(strconnect))
                    {
                        SqlCommand cmd = new SqlCommand("SP_GetPassDetailsByID", con);
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlDataAdapter sda = new SqlDataAdapter(cmd);
                        cmd.Parameters.AddWithValue("@PassID", id);
                        DataTable dt = new DataTable();
                        // SqlDataAdapter.Fill opens and closes a closed connection on its own, so
                        // the row is already loaded by the time the next line runs.
                        sda.Fill(dt);
                        con.Open();
                        if (dt.Rows.Count > 0)
                        {
                            // Only the first row is used. Status is copied as text, and Status1
                            // keeps its default false because it is never set here.
                            Pass.Pass_Name = dt.Rows[0]["Pass_Type"].ToString();
                            Pass.Pass_ID = Convert.ToInt32(dt.Rows[0]["Pass_ID"].ToString());
                            Pass.SiteNames = dt.Rows[0]["SiteName"].ToString();
                            Pass.Vehicle_Type = dt.Rows[0]["Vehicle_Type"].ToString();
                            Pass.Pass_Validity = dt.Rows[0]["Validity"].ToString();
                            Pass.Pass_Validity_Days = dt.Rows[0]["ValidityDays"].ToString();
                            Pass.Amount = dt.Rows[0]["Amount"].ToString();
                            Pass.Status = dt.Rows[0]["Status"].ToString();
                        }
                        con.Close();
                        // The dropdowns are filled while still inside the using block, but each
                        // helper opens its own connection.
                        ViewBag.SitedeptList = BindSiteDetails();
                        ViewBag.VehicleTypeList = BindVehiclesTypes();
                    }
                    return View(Pass);
                }
                else if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();

                    // The check runs after UserId is set from Session, because ManagerOwnsPass
                    // reads that field to get the manager's sites. A failed check returns to the
                    // list without a message.
                    if (!ManagerOwnsPass(id)) return RedirectToAction("ViewPass");
                    PassModel Pass = new PassModel();
                    using (SqlConnection con = new SqlConnection(strconnect))
                    {
                        SqlCommand cmd = new SqlCommand("SP_GetPassDetailsByID", con);
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlDataAdapter sda = new SqlDataAdapter(cmd);
                        cmd.Parameters.AddWithValue("@PassID", id);
                        DataTable dt = new DataTable();
                        sda.Fill(dt);
                        con.Open();
                        if (dt.Rows.Count > 0)
                        {
                            Pass.Pass_Name = dt.Rows[0]["Pass_Type"].ToString();
                            Pass.Pass_ID = Convert.ToInt32(dt.Rows[0]["Pass_ID"].ToString());
                            Pass.SiteNames = dt.Rows[0]["SiteName"].ToString();
                            Pass.Vehicle_Type = dt.Rows[0]["Vehicle_Type"].ToString();
                            Pass.Pass_Validity = dt.Rows[0]["Validity"].ToString();
                            Pass.Pass_Validity_Days = dt.Rows[0]["ValidityDays"].ToString();
                            Pass.Amount = dt.Rows[0]["Amount"].ToString();
                            Pass.Status = dt.Rows[0]["Status"].ToString();
                        }
                        con.Close();
                        // Managers get back only their own sites, so the edit form cannot offer
                        // other sites in the dropdown.
                        ViewBag.SitedeptList = BindSiteDetailsByID(UserId);
                        ViewBag.VehicleTypeList = BindVehiclesTypes();
                    }
                    return View(Pass);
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

        [HttpPost]
        public ActionResult EditPass(int id, PassModel Pass1)
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {

                if (Session["Designation"].ToString() == "Admin")
                {

                    // The lists are loaded before validation, so both the invalid-model return and
                    // the failed-update return render with populated dropdowns.
                    ViewBag.SitedeptList = BindSiteDetails();
                    ViewBag.VehicleTypeList = BindVehiclesTypes();
                    if (ModelState.IsValid)
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();

                        using (SqlConnection con = new SqlConnection(strconnect))
                        {
                            // Same day mapping as AddPass. There is no placeholder check in this
                            // action, so any validity other than "Monthly" or "Quarterly" is
                            // stored with "365".
                            if (Pass1.Pass_Validity == "Monthly")
                            {
                                Pass1.Pass_Validity_Days = "30";
                            }
                            else if (Pass1.Pass_Validity == "Quarterly")
                            {
                                Pass1.Pass_Validity_Days = "90";
                            }
                            else
                            {
                                Pass1.Pass_Validity_Days = "365";
                            }
                            SqlCommand cmd = new SqlCommand("SP_UpdatePassDetails", con);
                            cmd.Connection = con;
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@Pass_ID", id);
                            cmd.Parameters.AddWithValue("@Pass_Type", Pass1.Pass_Name);
                            cmd.Parameters.AddWithValue("@SiteName", Convert.ToString(Pass1.SiteNames));
                            cmd.Parameters.AddWithValue("@Vehicle_Type", Convert.ToString(Pass1.Vehicle_Type));
                            cmd.Parameters.AddWithValue("@Validity", Convert.ToString(Pass1.Pass_Validity));
                            cmd.Parameters.AddWithValue("@ValidityDays", Convert.ToString(Pass1.Pass_Validity_Days));
                            cmd.Parameters.AddWithValue("@Amount", Convert.ToString(Pass1.Amount));
                            // @updateby, @SSitename and @Designation pass the acting user's
                            // session details alongside the edited values.
                            cmd.Parameters.AddWithValue("@updateby", UserName);
                            cmd.Parameters.AddWithValue("@SSitename", SiteName);
                            cmd.Parameters.AddWithValue("@Designation", Designation);
                            con.Open();
                            if (cmd.ExecuteNonQuery() < 0)
                            {
                                ViewBag.Message = "Pass Details Update Successfully";
                                return RedirectToAction("ViewPass");
                            }
                            else
                            {
                                ViewBag.Message = "Pass Details Not Update Successfully";
                            }
                            con.Close();
                        }
                    }
                    // Returning View() with no model lets the form render again from the posted
                    // values held in ModelState.
                    return View();
                }
                else if (Session["Designation"].ToString() == "Manager")
                {
                    // The session values are copied before ManagerOwnsPass, since that check reads
                    // UserId.
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();

                    // This check runs before any data is loaded or written, so a manager posting
                    // another site's pass id is sent to the list with nothing changed.
                    if (!ManagerOwnsPass(id)) return RedirectToAction("ViewPass");
                    ViewBag.SitedeptList = BindSiteDetailsByID(UserId);
                    ViewBag.VehicleTypeList = BindVehiclesTypes();
                    if (ModelState.IsValid)
                    {
                        using (SqlConnection con = new SqlConnection(strconnect))
                        {
                            if (Pass1.Pass_Validity == "Monthly")
                            {
                                Pass1.Pass_Validity_Days = "30";
                            }
                            else if (Pass1.Pass_Validity == "Quarterly")
                            {
                                Pass1.Pass_Validity_Days = "90";
                            }
                            else
                            {
                                Pass1.Pass_Validity_Days = "365";
                            }
                            SqlCommand cmd = new SqlCommand("SP_UpdatePassDetails", con);
                            cmd.Connection = con;
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@Pass_ID", id);
                            cmd.Parameters.AddWithValue("@Pass_Type", Pass1.Pass_Name);
                            cmd.Parameters.AddWithValue("@SiteName", Convert.ToString(Pass1.SiteNames));
                            cmd.Parameters.AddWithValue("@Vehicle_Type", Convert.ToString(Pass1.Vehicle_Type));
                            cmd.Parameters.AddWithValue("@Validity", Convert.ToString(Pass1.Pass_Validity));
                            cmd.Parameters.AddWithValue("@ValidityDays", Convert.ToString(Pass1.Pass_Validity_Days));
                            cmd.Parameters.AddWithValue("@Amount", Convert.ToString(Pass1.Amount));
                            cmd.Parameters.AddWithValue("@updateby", UserName);
                            cmd.Parameters.AddWithValue("@SSitename", SiteName);
                            cmd.Parameters.AddWithValue("@Designation", Designation);
                            con.Open();
                            if (cmd.ExecuteNonQuery() < 0)
                            {
                                ViewBag.Message = "Pass Details Update Successfully";
                                return RedirectToAction("ViewPass");
                            }
                            else
                            {
                                ViewBag.Message = "Pass Details Not Update Successfully";
                            }
                            con.Close();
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
                // Same error capture as in AddPass: the last frame of the trace, the exception
                // type name and the session user name go into an ErrorModel for AddError.
                UserName = Session["UserName"].ToString();

                string errorMessage = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                string ErroMethod = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int Errorline = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string errorType = ex.GetType().Name;
                ErrorController erro = new ErrorController();

                ErrorModel error = new ErrorModel();
                error.ErrorLine = Errorline;
                error.ErrorMessage = errorMessage;
                error.ErrorMethodEvent = ErroMethod;
                error.ErrorPath = Path;
                error.ErrorType = errorType;
                error.ErrUserName = UserName;
                erro.AddError(error);
                return View();
            }
        }
        /// <summary>
        /// Same as Clear: Admin and Manager are sent to the pass list, and anyone else goes to
        /// login.
        /// </summary>
        public ActionResult ClearEdit() //clear the view
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            if ((Session["Designation"].ToString() == "Admin") || (Session["Designation"].ToString() == "Manager"))
            {
                ModelState.Clear();
                return RedirectToAction("ViewPass");
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }

        //Delete Pass
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeletePass(int id)
        {

            // Deletes a pass on a post that carries a valid anti-forgery token. The try covers the
            // role checks and the procedure call, so any exception ends in the error capture
            // below.
            try
            {
                if ((Session["UserName"] != null) || (Session["UserID"] != null) || (Session["Designation"] != null) || (Session["SiteID"] != null) || (Session["SiteName"] != null))
                {
                    if ((Session["Designation"].ToString() == "Admin") || (Session["Designation"].ToString() == "Manager"))
                    {
                        if (ModelState.IsValid)
                        {
                            UserName = Session["UserName"].ToString();
                            UserId = Convert.ToInt32(Session["UserID"]);
                            SiteName = Session["SiteName"].ToString();
                            Designation = Session["Designation"].ToString();
                            // Admins may delete any pass; Managers only one that ManagerOwnsPass
                            // accepts. The check comes after UserId is set on the lines above, and
                            // a failed check returns to the list without deleting anything.
                            if (Designation == "Manager" && !ManagerOwnsPass(id)) return RedirectToAction("ViewPass");

                            using (DeviceCon = new SqlConnection(strconnect))
                            {
                                DeviceCommand = new SqlCommand("SP_DeletePassDetails", DeviceCon);
                                DeviceCommand.Connection = DeviceCon;
                                DeviceCommand.CommandType = CommandType.StoredProcedure;
                                // SP_DeletePassDetails gets the pass id plus the acting user's
                                // name, session site and designation; its return value is not
                                // read, so the success message does not depend on whether a row
                                // matched.
                                DeviceCommand.Parameters.AddWithValue("@Pass_ID", id);
                                DeviceCommand.Parameters.AddWithValue("@updateby", UserName);
                                DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                                DeviceCommand.Parameters.AddWithValue("@Designation", Designation);

                                DeviceCon.Open();
                                DeviceCommand.ExecuteNonQuery();
                                DeviceCon.Close();
                                ViewBag.Message = "Pass Details Delete Successfully";
                                ModelState.Clear();
                            }
                        }
                        // Admin and Manager end on the pass list whether or not ModelState was
                        // valid; only the catch block returns a view.
                        return RedirectToAction("ViewPass");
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
            catch (Exception ex)
            {
                // Same error capture as in the other post actions, using the last frame of the
                // exception's trace.
                UserName = Session["UserName"].ToString();

                string errorMessage = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                string ErroMethod = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int Errorline = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string errorType = ex.GetType().Name;
                ErrorController erro = new ErrorController();

                ErrorModel error = new ErrorModel();
                error.ErrorLine = Errorline;
                error.ErrorMessage = errorMessage;
                error.ErrorMethodEvent = ErroMethod;
                error.ErrorPath = Path;
                error.ErrorType = errorType;
                error.ErrUserName = UserName;
                erro.AddError(error);
                return View();
            }
        }

        //Bind Site
        public List<PassModel> BindSiteDetailsByID(int UserID)
        {
            // Returns the sites linked to the given user id from SP_GetSiteNameByUserID, with only
            // Site_ID and SiteNames set. The same list fills the Manager dropdowns and serves as
            // the allowed-site list in ManagerOwnsPass.
            using (SqlConnection cn = new SqlConnection(strconnect))
            {
                List<PassModel> modelDD = new List<PassModel>();
                SqlCommand cmd1 = new SqlCommand("SP_GetSiteNameByUserID", cn);
                cmd1.CommandType = CommandType.StoredProcedure;
                cmd1.Parameters.AddWithValue("@UserID ", UserID);
                SqlDataAdapter dd = new SqlDataAdapter(cmd1);
                DataTable dt = new DataTable();
                cn.Open();
                dd.Fill(dt);
                // Rows are mapped in procedure order; a user with no linked sites gets an empty
                // list, so ManagerOwnsPass rejects every pass for them.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PassModel objDg = new PassModel();
                    objDg.Site_ID = Convert.ToInt32(dt.Rows[i]["Site_ID"].ToString());
                    objDg.SiteNames = dt.Rows[i]["Site_Name"].ToString();
                    modelDD.Add(objDg);
                }
                cn.Close();
                return modelDD;
            }
        }

        //A manager may only open, change or delete the passes of his own sites
        bool ManagerOwnsPass(int id)
        {
            // Runs two queries: the pass by id, then the sites of the current UserId. The && stops
            // early, so a missing pass returns false without the site query. Ownership is decided
            // by exact site name text, not by Site_ID. For example, a pass whose SiteName is "A"
            // is accepted only if one of the manager's sites is named exactly "A".
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                SqlCommand cmd = new SqlCommand("SP_GetPassDetailsByID", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@PassID", id);
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                return dt.Rows.Count > 0 && BindSiteDetailsByID(UserId).Exists(s => s.SiteNames == dt.Rows[0]["SiteName"].ToString());
            }
        }

        /// <summary>
        /// Same row-to-PassModel mapping as ViewALLPass, but SP_ViewPassDetailsManager is given a
        /// site id, so only passes for that site come back.
        /// </summary>
        public List<PassModel> ViewPassManager(int SiteID11)
        {

            List<PassModel> ModelPass = new List<PassModel>();
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                SqlCommand cmd = new SqlCommand("SP_ViewPassDetailsManager", con);
                cmd.CommandType = CommandType.StoredProcedure;
                // The site id comes from the caller: ViewPass passes the session SiteID, and
                // GetPassDetails passes the site the manager picked.
                cmd.Parameters.AddWithValue("@SiteID", SiteID11);
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                con.Open();
                sda.Fill(dt);
                con.Close();
                foreach (DataRow dr in dt.Rows)
                {
                    ModelPass.Add(new PassModel
                    {
                        Pass_ID = Convert.ToInt32(dr["Pass_ID"]),
                        Pass_Name = Convert.ToString(dr["Pass_Type"]),
                        SiteNames = Convert.ToString(dr["SiteName"]),
                        Vehicle_Type = Convert.ToString(dr["Vehicle_Type"]),
                        Pass_Validity = Convert.ToString(dr["Validity"]),
                        Pass_Validity_Days = Convert.ToString(dr["ValidityDays"]),
                        Amount = Convert.ToString(dr["Amount"]),
                        Status1 = Convert.ToBoolean(dr["Status"]),
                        Status = Convert.ToString(dr["Status"]),

                    });
                }
            }
            return ModelPass;
        }

        /// <summary>
        /// Returns the pass table as a partial view when a manager picks a site. It refills
        /// SitedeptList1 and puts the passes for SiteID1 in ViewBag.PassList for the
        /// _GetPassDetails partial; any other designation gets the partial named "ViewPass" with no
        /// data.
        /// </summary>
        public PartialViewResult GetPassDetails(int SiteID1)
        {

            if ((Session["UserName"] != null) || (Session["UserID"] != null) || (Session["Designation"] != null) || (Session["SiteID"] != null) || (Session["SiteName"] != null))
            {
                if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();

                    ViewBag.SitedeptList1 = BindSiteDetailsByID(UserId);
                    ViewBag.PassList = ViewPassManager(SiteID1);
                    return PartialView("_GetPassDetails");
                }
                else
                {
                    return PartialView("ViewPass");
                }
            }
            else
            {
                return PartialView("ViewPass");
            }
        }
    }
}
