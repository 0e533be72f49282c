/*
 * Serves the device pages of the site: admins add, edit and delete devices, and admins,
 * supervisors, managers and operators each get their own list or detail page. Each action reads
 * identity values from the session and compares the Designation text with an exact role name. When
 * the session is empty or the role does not match, the action redirects to the LogIn action of
 * UserLogin. All data comes from SQL Server stored procedures run over new connections built from
 * the DBConnection string, and the rows are copied into DeviceModel lists or ViewBag entries. The
 * count and operator helpers return nothing and only fill ViewBag, so they must run before the
 * view is returned. Exceptions in the three write actions and in those helpers go to
 * ErrorController.AddError instead of being rethrown, while the list and site loaders let
 * exceptions propagate.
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
    /// <summary>
    /// MVC's default controller factory creates one instance per request, so the fields below only
    /// hold values copied from the session during the current action.
    /// </summary>
    public class DeviceController : Controller
    {
        #region Define global veriable
        /// <summary>
        /// Read once for each controller instance. If the DBConnection entry is missing from
        /// configuration, the indexer returns null and ToString throws while the controller is
        /// being created, before any action runs.
        /// </summary>
        string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        /// <summary>
        /// Starts as an empty connection. AddDevice and DeleteDevice replace it with a new
        /// connection in their using headers, which dispose it when the block ends.
        /// </summary>
        SqlConnection DeviceCon = new SqlConnection();
        /// <summary>
        /// Each of the add and delete actions creates a new command here before using it, so
        /// nothing carries over between them.
        /// </summary>
        SqlCommand DeviceCommand;
        /// <summary>
        /// Reader over the rows returned by the save procedure in AddDevice.
        /// </summary>
        SqlDataReader dr;
        SqlConnection con = new SqlConnection();
        /// <summary>
        /// Integer form of the text in the result field, parsed after the save procedure has run.
        /// </summary>
        int Result;
        /// <summary>
        /// Copied from the session at the start of each role-checked action.
        /// </summary>
        int UserId;
        int SiteID;
        string result;
        string UserName;
        string SiteName;
        string Designation;
        #endregion

        #region  Page Index Actions
        /// <summary>
        /// Page Index Actions
        /// </summary>
        public ActionResult Index()
        {
            
            // The test passes when at least one of the five session keys is set. The reads below
            // call ToString on UserName, SiteName and Designation, so those keys must be present,
            // while Convert.ToInt32 turns a missing UserID or SiteID into 0.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                UserName = Session["UserName"].ToString();
                UserId = Convert.ToInt32(Session["UserID"]);
                SiteID = Convert.ToInt32(Session["SiteID"]);
                SiteName = Session["SiteName"].ToString();
                Designation = Session["Designation"].ToString();

                return View();
            }
            else
            {
                // Reached only when none of the five session keys is set.
                return RedirectToAction("LogIn", "UserLogin");
            }
        }
        #endregion

        #region  View Device Actions
        /// <summary>
        /// Add Device
        /// </summary>
        public ActionResult AddDevice()
        {
            // Uses the same session gate as Index. Only the exact, case-sensitive role text Admin
            // reaches the add form.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {                
                #region  Condition For User Is Super Admin OR Not
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    // Starts with an empty ModelState so the form shows no leftover values or
                    // validation errors.
                    ModelState.Clear();
                    // Gives the view every site from the site procedure under
                    // ViewBag.SitedeptList.
                    ViewBag.SitedeptList = BindSiteDetails();
                    return View();

                }
                else
                {
                    // Signed-in users with any other role are also sent to the login page.
                    return RedirectToAction("LogIn", "UserLogin");
                }
                #endregion
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }

        }
        /// <summary>
        /// Manger Access Site Details
        /// </summary>
        public List<DeviceModel> BindSite()
        {
            // Builds a Site_ID and SiteName pair from each row of SP_GetSiteName. It reads the
            // same rows as BindSiteDetails but closes the connection before copying them.
            List<DeviceModel> SiteList = new List<DeviceModel>();
            using (SqlConnection SCon = new SqlConnection(strconnect))
            {
                SqlCommand SCmd = new SqlCommand("SP_GetSiteName", SCon);
                SCmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter SAD = new SqlDataAdapter(SCmd);
                DataTable DT = new DataTable();
                SCon.Open();
                // DataAdapter.Fill leaves a connection in the state it found it, so the connection
                // opened above stays open until the Close below.
                SAD.Fill(DT);
                SCon.Close();
                foreach (DataRow DRow in DT.Rows)
                {
                    // Convert.ToInt32 throws on a DBNull Site_ID, while Convert.ToString turns a
                    // DBNull Site_Name into an empty string.
                    SiteList.Add(new DeviceModel
                    {
                        Site_ID = Convert.ToInt32(DRow["Site_ID"]),
                        SiteName = Convert.ToString(DRow["Site_Name"])
                    });
                }
                return SiteList;
            }
        }
        /// <summary>
        /// Manger Access Site Details
        /// </summary>
        private List<DeviceModel> BindSiteDetails()
        {
            using (SqlConnection SCon = new SqlConnection(strconnect))
            {

                // The admin add and edit pages use this list for ViewBag.SitedeptList. It comes
                // back empty, not null, when the procedure returns no rows.
                List<DeviceModel> VList = new List<DeviceModel>();
                SqlCommand SCmd = new SqlCommand("SP_GetSiteName", SCon);
                SCmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter da = new SqlDataAdapter(SCmd);
                DataTable dt = new DataTable();
                SCon.Open();
                da.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DeviceModel allVeh = new DeviceModel();


                    // Site_ID goes through ToString first. A DBNull becomes an empty string, and
                    // Convert.ToInt32 then throws FormatException on it.
                    allVeh.Site_ID = Convert.ToInt32(dt.Rows[i]["Site_ID"].ToString());
                    allVeh.SiteName = dt.Rows[i]["Site_Name"].ToString();
                    VList.Add(allVeh);
                }
                SCon.Close();
                return VList;
            }
        }
        /// <summary>
        /// Add Device
        /// </summary>
        [HttpPost]
        public ActionResult AddDevice(DeviceModel Device)
        {
            // Only a missing Designation is checked before the try block. A missing UserName or
            // SiteName shows up later as an exception inside it.
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {
                // Only the exact role text Admin may save. Every other role goes to the login
                // page.
                if (Session["Designation"].ToString() == "Admin")
                {
                    #region  Add Device Information
                    // When validation of the bound DeviceModel fails, nothing is saved and the
                    // form is shown again with its errors and the site list.
                    if (ModelState.IsValid)
                    {
                        #region To chk user select site or not
                        // The prompt text of the site list counts as "no site chosen". The
                        // comparison is exact, so this string and the prompt option must stay
                        // identical.
                        if (Device.SiteName == "Please Select Site")
                        {
                            ViewBag.Message = "Please Select Site and Type For Device Allocation";
                          
                        }
                        #endregion
                        else
                        {
                            #region Variables
                            // The audit values come from the session, not from the posted form.
                            UserName = Session["UserName"].ToString();
                            UserId = Convert.ToInt32(Session["UserID"]);
                            SiteID = Convert.ToInt32(Session["SiteID"]);
                            SiteName = Session["SiteName"].ToString();
                            Designation = Session["Designation"].ToString();

                            #endregion

                            // Assigning the field in the using header means the connection is
                            // disposed when the block ends, so DeviceCon cannot be reopened after
                            // it.
                            using (DeviceCon = new SqlConnection(strconnect))
                            {
                                DeviceCommand = new SqlCommand("SP_SaveDeviceDetails", DeviceCon);
                                DeviceCommand.Connection = DeviceCon;
                                DeviceCommand.CommandType = CommandType.StoredProcedure;

                                #region pass parameter value
                                // AddWithValue infers each SQL type from the .NET value. A null
                                // property gives a parameter with a null Value, which SqlClient
                                // does not send, so the procedure's default applies or the call
                                // fails for a missing parameter.
                                DeviceCommand.Parameters.AddWithValue("@DeviceName", Device.DeviceName);
                                DeviceCommand.Parameters.AddWithValue("@ModelName", Device.ModelName);
                                DeviceCommand.Parameters.AddWithValue("@SerialNumber", Device.SerialNumber);
                                DeviceCommand.Parameters.AddWithValue("@UnidentifyNumber", Device.UniqueIdentificationNo);
                                DeviceCommand.Parameters.AddWithValue("@CompanyName", Device.Companyname);
                                // The site is passed by the name chosen in the form, not by its
                                // Site_ID.
                                DeviceCommand.Parameters.AddWithValue("@SiteName", Device.SiteName);
                                DeviceCommand.Parameters.AddWithValue("@Description", Device.Description);
                                DeviceCommand.Parameters.AddWithValue("@DeviceIEMI", Device.Device_IMEI);
                                DeviceCommand.Parameters.AddWithValue("@MobileNumber", Device.MobileNumber);
                                DeviceCommand.Parameters.AddWithValue("@SIM1", Device.SIM1number);
                                // The last three parameters carry the signed-in user's name, site
                                // name and role from the session.
                                DeviceCommand.Parameters.AddWithValue("@CreatedBy", UserName);
                                DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                                DeviceCommand.Parameters.AddWithValue("@Designation", Designation);
                                #endregion
                                DeviceCon.Open();

                                #region For Object Id  of devices
                                // Reads every row and keeps only the first column of the last one.
                                // With no rows, result keeps its earlier value, which is null on a
                                // new controller instance, and int.Parse then throws into the
                                // catch block below.
                                dr = DeviceCommand.ExecuteReader();
                                while (dr.Read())
                                {
                                    result = dr[0].ToString();
                                }
                                #endregion

                                // For example, a returned "17" gives Result 17 and the success
                                // message, while "0" or "-1" gives the already-available message.
                                // Text that is not an integer throws FormatException.
                                Result = int.Parse(result);
                                #region  IF Operator Save sUccessfully
                                if (Result > 0)
                                {
                                    ViewBag.Message = "Device Details Save Successfully";
                                    // Clearing ModelState after a save makes the form render empty
                                    // instead of showing the posted values again.
                                    ModelState.Clear();

                                }               
                                #endregion
                                #region If Device Already Avalble
                                else
                                {
                                    ViewBag.Message = "Device Details Details already Available";
                                }
                                #endregion
                                DeviceCon.Close();
                            }
                        }
                        
                    }
                    // Reloaded on every normal path that returns the view, because ViewBag lasts
                    // for only one request.
                    ViewBag.SitedeptList = BindSiteDetails();
                    return View();
                    #endregion

                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
                    }
                    catch (Exception ex)
                    {

                // Logs the failure under the session user name. This line itself throws if
                // UserName is missing from the session.
                UserName = Session["UserName"].ToString(); ;
                string Message = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                // The last frame of an exception's stack trace is the method that caught it, so
                // path, method and line point at this action. Without debug symbols, the file name
                // is null and the line is 0.
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                // Only the short type name is stored, for example SqlException.
                string Type = ex.GetType().Name;
                // Created with new, outside MVC routing, so its ControllerContext is not set.
                ErrorController ErrorController = new ErrorController();
                ErrorModel EModel = new ErrorModel();
                EModel.ErrorLine = Line;
                EModel.ErrorMessage = Message;
                EModel.ErrorMethodEvent = Method;
                EModel.ErrorPath = Path;
                EModel.ErrorType = Type;
                EModel.ErrUserName = UserName;
                ErrorController.AddError(EModel);
                // Renders the add view again without a model and without a message.
                return View();

                    }

        }

        #region  Clear Device Entery Details
        [HttpGet]
        public ActionResult Clear()
        {
            // Affects only this request. The redirect makes the browser request AddDevice again,
            // and that action clears ModelState itself.
            ModelState.Clear();
            return RedirectToAction("AddDevice");

        }
        #endregion



        #endregion


        #region View Device Actions
        /// <summary>
        /// View Device
        /// </summary>
        public ActionResult ViewDevice()
        {
            // Same session gate as Index. Which branch runs depends only on the exact Designation
            // text.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                #region  Till so for Admin Diplasy Code
                #region  Admin Access Device List Page
                // Admins see every device with counts for all sites. Supervisors see their session
                // site, and operators see only their own allocation.
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    ModelState.Clear();
                    // Must run before the view is returned, because it only fills ViewBag.Total,
                    // TotalActive and TotalInActive.
                    GetDeviceCount();
                    return View(ViewALLDevice());
                }
                #endregion
                #region  Supervisor Access Device List Page
                else if (Session["Designation"].ToString() == "Supervisor")
                {

                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();

                    ModelState.Clear();
                    // Supervisors use the manager count procedures, limited to the SiteID from the
                    // session.
                    GetDeviceCountManger(SiteID);
                    // The model is the site-scoped list produced by the manager procedure.
                    return View(ViewDevicesSuperVisor(SiteID));
                }
                #endregion
                #region  Operator Access Device List Page
                else if (Session["Designation"].ToString() == "Operator")
                {
                    #region   Device Allocate To Operator
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    ModelState.Clear();
                    // Both calls only fill ViewBag, so the view gets no model. The session's
                    // SiteID and UserId choose which rows are read.
                    OperatorInformation(SiteID, UserId);
                    OperatorAllocateDevice(SiteID, UserId);
                    #endregion


                    return View();
                }
                #endregion
                #region  if User id Mis Match
                else
                {
                    // Any other role text, including Manager, goes to login. Managers have their
                    // own page, ViewDeviceManager.
                    return RedirectToAction("LogIn", "UserLogin");
                }
                #endregion
                #endregion

               
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }
        #endregion
        #region View ALL Device List
        /// <summary>
        /// View ALL Device List
        /// </summary>
        public List<DeviceModel> ViewALLDevice()
        {

            // Maps every row of SP_ViewDeviceDetails to a DeviceModel, with no site filter. Used
            // for the admin list.
            List<DeviceModel> EList = new List<DeviceModel>();
            using (SqlConnection SCon = new SqlConnection(strconnect))
            {
                SqlCommand SCmd = new SqlCommand("SP_ViewDeviceDetails", SCon);
                SCmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter SAD = new SqlDataAdapter(SCmd);
                DataTable DT = new DataTable();
                SCon.Open();
                SAD.Fill(DT);
                foreach (DataRow DRow in DT.Rows)
                {
                    // Status is read twice, as a bool into Status1 and as text into Status.
                    // Convert.ToBoolean accepts a bit value or the strings True and False, and
                    // throws on DBNull or any other text.
                    EList.Add(new DeviceModel
                    {
                        Device_ID = Convert.ToInt32(DRow["DeviceID"]),
                        DeviceName = Convert.ToString(DRow["DeviceName"]),
                        Site_Name = Convert.ToString(DRow["SiteName"]),
                        Device_IMEI = Convert.ToString(DRow["IMEINumber"]),
                        SerialNumber = Convert.ToString(DRow["SerialNumber"]),
                        ModelName = Convert.ToString(DRow["ModelName"]),
                        UniqueIdentificationNo = Convert.ToString(DRow["UniqueIdentificationNo"]),
                        Companyname = Convert.ToString(DRow["Companyname"]),
                        MobileNumber = Convert.ToString(DRow["MobileNumber"]),
                        SIM1number = Convert.ToString(DRow["Sim1Number"]),
                        Description = Convert.ToString(DRow["Description"]),
                        Status1 = Convert.ToBoolean(DRow["Status"]),
                        Status = Convert.ToString(DRow["Status"])
                    });;

                }
                SCon.Close();
                // An empty result gives an empty list, not null.
                return EList;

            }
        }
        #endregion
        #region Get Device Count
        /// <summary>
        /// Get Device Count
        /// </summary>
        public void GetDeviceCount()
        {
            // Each of the three count procedures returns a TotalCount column. Only its first row
            // is read, and it is stored as text.
            try
            {
                #region To chk user is valide or not based on session value
                // Only the Admin role gets counts. For any other role, none of the three ViewBag
                // entries is set.
                if (Session["Designation"].ToString() == "Admin")
                {
                    //Total Device Count
                    using (SqlConnection SCon = new SqlConnection(strconnect))
                    {
                        SqlCommand SCmd = new SqlCommand("SP_GetTotalDevCount", SCon);
                        SCmd.CommandType = CommandType.StoredProcedure;
                        SqlDataAdapter SAD = new SqlDataAdapter(SCmd);
                        DataTable ST = new DataTable();
                        // Fill opens the closed connection and closes it again by itself. The Open
                        // after it keeps the connection open only until the Close that follows.
                        SAD.Fill(ST);
                        SCon.Open();
                        // A procedure that returns no rows leaves ViewBag.Total unset, so the view
                        // sees null rather than zero.
                        if (ST.Rows.Count > 0)
                        {
                            ViewBag.Total = ST.Rows[0]["TotalCount"].ToString();
                        }
                        SCon.Close();

                        //Active Device Count
                        SqlDataAdapter DAD = new SqlDataAdapter(new SqlCommand("SP_GetActiveDeviceCount", SCon) { CommandType = CommandType.StoredProcedure });
                        // The same connection object serves every adapter. The Close before this
                        // adapter lets its Fill open the connection again.
                        DataTable Dt = new DataTable();
                        DAD.Fill(Dt);
                        SCon.Open();
                        if (Dt.Rows.Count > 0)
                        {
                            ViewBag.TotalActive = Dt.Rows[0]["TotalCount"].ToString();
                        }
                        SCon.Close();
                        //IN Active Device Count

                        SqlDataAdapter SDAD = new SqlDataAdapter(new SqlCommand("SP_GetInActiveDevCount", SCon) { CommandType = CommandType.StoredProcedure });
                        DataTable SDT = new DataTable();
                        // Here the connection is opened before Fill, so Fill leaves it open until
                        // the Close below.
                        SCon.Open();
                        SDAD.Fill(SDT);
                        if (SDT.Rows.Count > 0)
                        {
                            ViewBag.TotalInActive = SDT.Rows[0]["TotalCount"].ToString();
                        }
                        SCon.Close();

                    }
                }
                else
                {
                    RedirectToAction("LogIn", "UserLogin");
                }
                #endregion
            }

            catch (Exception ex)
            {
                // An error in any count is logged and swallowed. The counts after it are skipped,
                // and the calling action still renders its view.
                UserName = Session["UserName"].ToString(); ;
                string Message = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string Type = ex.GetType().Name;
                ErrorController ErrorController = new ErrorController();
                ErrorModel EModel = new ErrorModel();
                EModel.ErrorLine = Line;
                EModel.ErrorMessage = Message;
                EModel.ErrorMethodEvent = Method;
                EModel.ErrorPath = Path;
                EModel.ErrorType = Type;
                EModel.ErrUserName = UserName;
                ErrorController.AddError(EModel);
            }
        }
        #endregion
        #region Edit Device
        /// <summary>
        /// Edit Device
        /// </summary>
        public ActionResult EditDevice(int id)
        {
            // Same session gate as Index. Only Admin may open the edit form.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
               
                #region Condition User is Admin or not
                if (Session["Designation"].ToString() == "Admin")
                {

                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();

                    #region Variables
                    // Starts blank, so an id with no matching row renders an empty form with
                    // Device_ID 0.
                    DeviceModel DModel = new DeviceModel();

                    #endregion
                    using (SqlConnection SCon = new SqlConnection(strconnect))
                    {
                        SqlCommand SCmd = new SqlCommand("SP_GetDeviceDetailsByID", SCon);
                        SCmd.CommandType = CommandType.StoredProcedure;

                        #region Pass Perameter value
                        SqlDataAdapter SAD = new SqlDataAdapter(SCmd);
                        // Added after the adapter is built. This still works because the adapter
                        // holds the same command object and reads its parameters only when Fill
                        // runs.
                        SCmd.Parameters.AddWithValue("@DeviceId", id);
                        #endregion

                        DataTable DT = new DataTable();
                        SAD.Fill(DT);
                        SCon.Open();
                        #region If Device BY ID is Find In Database
                        // When the procedure returns several rows, only the first one is used.
                        if (DT.Rows.Count > 0)
                        {
                            #region Variables                          
                            // ToString followed by Convert.ToInt32 means a DBNull DeviceID throws
                            // FormatException.
                            DModel.Device_ID = Convert.ToInt32(DT.Rows[0]["DeviceID"].ToString());
                            DModel.SiteName = DT.Rows[0]["SiteName"].ToString();
                            // One SiteName column feeds both SiteName, the property the add and
                            // edit posts bind and send, and Site_Name, the property the list
                            // mappings fill.
                            DModel.Site_Name= DT.Rows[0]["SiteName"].ToString();
                            DModel.Device_IMEI = DT.Rows[0]["IMEINumber"].ToString();
                            DModel.Description = DT.Rows[0]["Description"].ToString();
                            DModel.DeviceName = DT.Rows[0]["DeviceName"].ToString();
                            DModel.SerialNumber = DT.Rows[0]["SerialNumber"].ToString();
                            DModel.UniqueIdentificationNo = DT.Rows[0]["UniqueIdentificationNo"].ToString();
                            DModel.ModelName = DT.Rows[0]["ModelName"].ToString();
                            DModel.Companyname = DT.Rows[0]["Companyname"].ToString();                          
                            DModel.MobileNumber= DT.Rows[0]["MobileNumber"].ToString();
                            DModel.SIM1number = DT.Rows[0]["Sim1Number"].ToString();
                            // Only the text form of Status is set here, so Status1 stays false.
                            DModel.Status = DT.Rows[0]["Status"].ToString();
                            #endregion

                        }
 
                        #endregion
                        SCon.Close();
                        // The site list is loaded over a separate connection after this one has
                        // been closed.
                        ViewBag.SitedeptList = BindSiteDetails();
                        return View(DModel);

                    }

                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
                #endregion
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }
        #region Edit Device
        /// <summary>
        /// Edit Device
        /// </summary>
        [HttpPost]
        public ActionResult EditDevice(int id, DeviceModel Device1)
        {
            // Only a missing Designation is checked before the try block. Other missing session
            // keys throw inside it and are logged.
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    // Loaded before validation, so every later normal return of the view has the
                    // site list.
                    ViewBag.SitedeptList = BindSiteDetails();
                    if (ModelState.IsValid)
                    {
                        #region Variables
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();

                        #endregion
                        using (SqlConnection SCon = new SqlConnection(strconnect))
                        {
                            SqlCommand SCmd = new SqlCommand("SP_UpdateDeviceDetails", SCon)
                            {
                                Connection = SCon,
                                CommandType = CommandType.StoredProcedure
                            };
                            #region Pass perameter value
                            // The row to update is chosen by the route id, not by any Device_ID in
                            // the posted model.
                            SCmd.Parameters.AddWithValue("@Device_ID", id);
                            SCmd.Parameters.AddWithValue("@SiteName", Device1.SiteName);                            
                            SCmd.Parameters.AddWithValue("@DeviceName", Device1.DeviceName);
                            SCmd.Parameters.AddWithValue("@ModelName", Device1.ModelName);
                            SCmd.Parameters.AddWithValue("@SerialNumber", Device1.SerialNumber);
                            SCmd.Parameters.AddWithValue("@UnidentifyNumber", Device1.UniqueIdentificationNo);
                            SCmd.Parameters.AddWithValue("@CompanyName", Device1.Companyname);
                            SCmd.Parameters.AddWithValue("@DeviceIEMI", Device1.Device_IMEI);
                            SCmd.Parameters.AddWithValue("@MobileNumber", Device1.MobileNumber);
                            SCmd.Parameters.AddWithValue("@SIM1", Device1.SIM1number);
                            SCmd.Parameters.AddWithValue("@Description", Device1.Description);
                            // The posted text form of Status is sent, not Status1.
                            SCmd.Parameters.AddWithValue("@status", Device1.Status);                           
                            // @updateby, @SSitename and @Designation carry the session user's
                            // name, site name and role.
                            SCmd.Parameters.AddWithValue("@updateby", UserName);
                            SCmd.Parameters.AddWithValue("@SSitename", SiteName);
                            SCmd.Parameters.AddWithValue("@Designation", Designation);
                            #endregion
                            SCon.Open();
                            #region if Operatore Updated Success Fully
                            // SqlCommand.ExecuteNonQuery returns -1 when no row count is reported,
                            // for example when the procedure sets NOCOUNT on. This code treats any
                            // negative value as success and any count of zero or more as failure.
                            if (SCmd.ExecuteNonQuery() < 0)
                            {
                                ViewBag.Message = "Device Details Update Successfully";
                                // On success the user goes to the device list.
                                return RedirectToAction("ViewDevice");
                            }
                            #endregion
                            #region If Operator not Updated Success
                            else
                            {
                                ViewBag.Message = "Device Details Not Update Successfully";
                                
                            }

                            // Reached only on the failure path. The user then stays on the edit
                            // form with the message.
                            SCon.Close();
                            #endregion

                        }
                    }
                    // Reached after invalid input or a failed update. View() passes no model.
                    return View();
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }

            }

             catch (Exception ex)
                    {

                // Logs the failure under the session user name. This line throws if UserName is
                // missing from the session.
                UserName = Session["UserName"].ToString(); ;
                string Message = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string Type = ex.GetType().Name;
                ErrorController ErrorController = new ErrorController();
                ErrorModel EModel = new ErrorModel();
                EModel.ErrorLine = Line;
                EModel.ErrorMessage = Message;
                EModel.ErrorMethodEvent = Method;
                EModel.ErrorPath = Path;
                EModel.ErrorType = Type;
                EModel.ErrUserName = UserName;
                ErrorController.AddError(EModel);
                // Shows the edit view again without a model after logging.
                return View();

                    }
        }
        #endregion

        #region Edit Cancel
        /// <summary>
        /// Edit Cancel
        /// </summary>
        public ActionResult ClearEdit()
        {
            // The redirect starts a new request for the device list. Clearing ModelState only
            // affects this one.
            ModelState.Clear();
            return RedirectToAction("ViewDevice");
        }
        #endregion
        #endregion
        #region Delete Device
        /// <summary>
        /// Delete Device
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteDevice(int id)
        {
            // MVC checks the anti-forgery token before this body runs. Once past that check, the
            // same session gate as Index applies.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {

                #region Auth Check for Admin
                try
                {
                    if (Session["Designation"].ToString() == "Admin")
                    {
                        #region If Model State Is Valid
                        // When ModelState is invalid, nothing is deleted, and the user is still
                        // sent back to the device list.
                        if (ModelState.IsValid)
                        {
                            #region variable for session name
                            // SiteID is not read here because the delete procedure takes no site
                            // id.
                            UserName = Session["UserName"].ToString();
                            UserId = Convert.ToInt32(Session["UserID"]);
                            SiteName = Session["SiteName"].ToString();
                            Designation = Session["Designation"].ToString();
                            #endregion
                            using (DeviceCon = new SqlConnection(strconnect))
                            {
                                DeviceCommand = new SqlCommand("SP_DeleteDeviceDetails", DeviceCon);
                                DeviceCommand.Connection = DeviceCon;
                                DeviceCommand.CommandType = CommandType.StoredProcedure;
                                #region pass Perameter value
                                // The device is chosen by id alone. The other parameters carry the
                                // session user's name, site name and role.
                                DeviceCommand.Parameters.AddWithValue("@DeviceID", id);
                                DeviceCommand.Parameters.AddWithValue("@updateby", UserName);
                                DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                                DeviceCommand.Parameters.AddWithValue("@Designation", Designation);
                                #endregion
                                DeviceCon.Open();
                                #region if Operator Delete Sucuss Fully
                                // ExecuteNonQuery is read the same way as in the edit action: a
                                // negative value counts as deleted, and zero or more as not
                                // deleted.
                                if (DeviceCommand.ExecuteNonQuery() < 0)
                                {
                                    ViewBag.Message = "Device Details Delete Successfully";
                                }
                                #endregion
                                #region IF operator Delete UnSucuses
                                else
                                {
                                    ViewBag.Message = "Device Details  NOT Delete Successfully";
                                }
                                DeviceCon.Close();
                                ModelState.Clear();
                                #endregion
                            }
                        }
                        #endregion

                        // Both outcomes end on the device list.
                        return RedirectToAction("ViewDevice");
                    }
                    else
                    {
                        return RedirectToAction("LogIn", "UserLogin");
                    }

                }

                catch (Exception ex)
                {

                    // Logs the failure under the session user name and returns a view named after
                    // this action, without a model.
                    UserName = Session["UserName"].ToString(); ;
                    string Message = ex.Message;
                    StackTrace st = new StackTrace(ex, true);
                    string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                    string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                    int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                    string Type = ex.GetType().Name;
                    ErrorController ErrorController = new ErrorController();
                    ErrorModel EModel = new ErrorModel();
                    EModel.ErrorLine = Line;
                    EModel.ErrorMessage = Message;
                    EModel.ErrorMethodEvent = Method;
                    EModel.ErrorPath = Path;
                    EModel.ErrorType = Type;
                    EModel.ErrUserName = UserName;
                    ErrorController.AddError(EModel);
                    return View();

                }
                #endregion
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }

        }
        #endregion

        #region  Manager display View Device List
        /// <summary>
        /// Manager display View Device List
        /// </summary>
        public ActionResult ViewDeviceManager()
        {
            // Same session gate as Index.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
               
                #region Check User Designation
                
                // Only the exact role text Manager passes. Admins and the other roles are sent to
                // the login page.
                if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    ModelState.Clear();

                    // Managers get only the sites linked to their UserId, not the full site list.
                    ViewBag.SitedeptList = BindSiteDetailsByID(UserId);
                    // Counts and the list start from the session SiteID. GetRecord later switches
                    // both to a site the manager picks.
                    GetDeviceCountManger(SiteID);
                    return View(ViewDevicesManager(SiteID));
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
                #endregion
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }

        #region  Manager display View Device List
        /// <summary>
        /// Manager display View Device List
        /// </summary>
        public List<DeviceModel> ViewDevicesManager(int SiteID)
        {

            // A site-scoped list. ViewDevicesManager1 and ViewDevicesSuperVisor use the same
            // procedure and mapping.
            List<DeviceModel> EList = new List<DeviceModel>();
            using (SqlConnection SCon = new SqlConnection(strconnect))
            {
                SqlCommand SCmd = new SqlCommand("SP_ViewDeviceDetailsByManager", SCon);
                SCmd.CommandType = CommandType.StoredProcedure;
                // The procedure uses @SiteID to limit the rows to one site.
                SCmd.Parameters.AddWithValue("@SiteID", SiteID);
                SqlDataAdapter SAD = new SqlDataAdapter(SCmd);
                DataTable DT = new DataTable();
                SCon.Open();
                SAD.Fill(DT);
                foreach (DataRow DRow in DT.Rows)
                {
                    EList.Add(new DeviceModel
                    {
                        Device_ID = Convert.ToInt32(DRow["DeviceID"]),
                        DeviceName = Convert.ToString(DRow["DeviceName"]),
                        Site_Name = Convert.ToString(DRow["SiteName"]),
                        Device_IMEI = Convert.ToString(DRow["IMEINumber"]),
                        SerialNumber = Convert.ToString(DRow["SerialNumber"]),
                        ModelName = Convert.ToString(DRow["ModelName"]),
                        UniqueIdentificationNo = Convert.ToString(DRow["UniqueIdentificationNo"]),
                        Companyname = Convert.ToString(DRow["Companyname"]),
                        MobileNumber = Convert.ToString(DRow["MobileNumber"]),
                        SIM1number = Convert.ToString(DRow["Sim1Number"]),
                        Description = Convert.ToString(DRow["Description"]),
                        Status1 = Convert.ToBoolean(DRow["Status"]),
                        Status = Convert.ToString(DRow["Status"])
                    }); ;
                    
                }
                SCon.Close();
                return EList;

            }
        }
        #endregion

        #region Get Device Count By Manager SiteID
        /// <summary>
        /// Get Device Count By Manager SiteID
        /// </summary>
        public void GetDeviceCountManger(int SiteID)
        {

            try
            {
                // Runs three site-filtered count procedures one after another. Each first-row
                // TotalCount goes into the same ViewBag keys GetDeviceCount uses, so a view reads
                // the same names for either scope.
                using (SqlConnection SCon = new SqlConnection(strconnect))
                {
                    //Total Device Count
                    SqlCommand SCmd = new SqlCommand("SP_GetTotalDevCountManger", SCon);
                    SCmd.CommandType = CommandType.StoredProcedure;
                    #region pass Perameter Value
                    SCmd.Parameters.AddWithValue("@SiteId", SiteID);
                    #endregion
                    SqlDataAdapter SAD = new SqlDataAdapter(SCmd);
                    DataTable ST = new DataTable();
                    SCon.Open();
                    SAD.Fill(ST);
                    #region if Device Avalble for manager
                    // A procedure with no rows leaves its ViewBag key unset, not zero.
                    if (ST.Rows.Count > 0)
                    {
                        ViewBag.Total = ST.Rows[0]["TotalCount"].ToString();
                    }
                    #endregion
                    SCon.Close();                                     
                    // Each count gets its own command on the same connection, which is closed
                    // between queries.
                    SqlCommand SCmd1 = new SqlCommand("SP_GetActiveTotalDevCountManger", SCon);
                    SCmd1.CommandType = CommandType.StoredProcedure;
                    #region pass Perameter Value
                    SCmd1.Parameters.AddWithValue("@SiteID", SiteID);
                    #endregion
                    SqlDataAdapter DAD = new SqlDataAdapter(SCmd1);
                    DataTable Dt = new DataTable();
                    SCon.Open();
                    DAD.Fill(Dt);
                    #region  For Active Device According To MAnge
                    if (Dt.Rows.Count > 0)
                    {
                        ViewBag.TotalActive = Dt.Rows[0]["TotalCount"].ToString();
                    }
                    #endregion
                    SCon.Close();                   
                    SqlCommand SCmd2 = new SqlCommand("SP_GetInActiveTotalDevCountManger", SCon);
                    SCmd2.CommandType = CommandType.StoredProcedure;
                    SCmd2.Parameters.AddWithValue("@SiteID", SiteID);
                    SqlDataAdapter SDAD = new SqlDataAdapter(SCmd2);
                    DataTable SDT = new DataTable();
                    // Fill runs on the closed connection and opens and closes it by itself. The
                    // Open after it lasts only until the Close below.
                    SDAD.Fill(SDT);
                    SCon.Open();
                    #region  For InActive Device According To MAnge
                    if (SDT.Rows.Count > 0)
                    {
                        ViewBag.TotalInActive = SDT.Rows[0]["TotalCount"].ToString();
                    }
                    SCon.Close();
                    #endregion
                }
                }

            catch (Exception ex)
            {

                // Called from ViewDevice, ViewDeviceManager and GetRecord. An error is logged, and
                // the page still renders with whatever counts were set before the error.
                UserName = Session["UserName"].ToString(); ;
                string Message = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string Type = ex.GetType().Name;
                ErrorController ErrorController = new ErrorController();
                ErrorModel EModel = new ErrorModel();
                EModel.ErrorLine = Line;
                EModel.ErrorMessage = Message;
                EModel.ErrorMethodEvent = Method;
                EModel.ErrorPath = Path;
                EModel.ErrorType = Type;
                EModel.ErrUserName = UserName;
                ErrorController.AddError(EModel);
            }
        }
        #endregion

        #region Drop Down List For Site Name By Manger ID
        /// <summary>
        /// Drop Down List For Site Name By Manger ID
        /// </summary>
        public List<DeviceModel> BindSiteDetailsByID(int UserID)
        {

            using (SqlConnection SCon = new SqlConnection(strconnect))
            {
                // Returns the sites that SP_GetSiteNameByUserID links to the user. GetRecord also
                // uses this list to check that a requested site belongs to the manager.
                List<DeviceModel> CModel = new List<DeviceModel>();
                SqlCommand SCmd = new SqlCommand("SP_GetSiteNameByUserID", SCon);
                SCmd.CommandType = CommandType.StoredProcedure;
                SCmd.Parameters.AddWithValue("@UserID ", UserID);
                SqlDataAdapter da = new SqlDataAdapter(SCmd);
                DataTable dt = new DataTable();
                SCon.Open();
                da.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DeviceModel CModel1 = new DeviceModel();


                    // A DBNull Site_ID becomes an empty string through ToString, and
                    // Convert.ToInt32 then throws FormatException.
                    CModel1.Site_ID = Convert.ToInt32(dt.Rows[i]["Site_ID"].ToString());
                    CModel1.SiteName = dt.Rows[i]["Site_Name"].ToString();
                    CModel.Add(CModel1);
                }
                SCon.Close();
                return CModel;
            }
        }
        #endregion

        #region Device Details Site ID Wise
        /// <summary>
        /// Device Details Site ID Wise
        /// </summary>
        public PartialViewResult GetRecord(int SiteID1)
        {
            // Returns only partial views. Every refusal returns the partial ViewEmployeeManager
            // instead of a redirect.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
               
                #region Check User Designation
                if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();

                    // Refuses a SiteID1 that is not one of the manager's own sites. For example,
                    // if the procedure returns sites 3 and 7, SiteID1 = 5 gets the refusal
                    // partial, while 7 goes on to the device partial.
                    if (!BindSiteDetailsByID(UserId).Exists(s => s.Site_ID == SiteID1))
                    {
                        return PartialView("ViewEmployeeManager");
                    }
                    #region  For Active InActive Count MAnager
                    // Counts are worked out for the chosen site, not for the session site.
                    GetDeviceCountManger(SiteID1);
                    #endregion
                    // The same site list is fetched again, so each request runs this procedure
                    // twice.
                    ViewBag.SitedeptList = BindSiteDetailsByID(UserId);
                    // The device list reaches the partial through ViewBag.DeviceList, not as its
                    // model.
                    ViewBag.DeviceList = ViewDevicesManager1(SiteID1);//For Drop Down ID Wise Record
                    return PartialView("_GetDeviceBySiteID");
                }
                // Any role other than Manager gets the same refusal partial.
                return PartialView("ViewEmployeeManager");
                #endregion
            }
            else
            {
                return PartialView("ViewEmployeeManager");
            }
        }
        #endregion

        #region View Device Manager Defect List
        /// <summary>
        /// View Device Manager Defect List
        /// </summary>
        public List<DeviceModel> ViewDevicesManager1(int SiteID)
        {

            // Same procedure and mapping as ViewDevicesManager. GetRecord uses this one to fill
            // ViewBag.DeviceList.
            List<DeviceModel> EList = new List<DeviceModel>();
            using (SqlConnection SCon = new SqlConnection(strconnect))
            {
                SqlCommand SCmd = new SqlCommand("SP_ViewDeviceDetailsByManager", SCon);
                SCmd.CommandType = CommandType.StoredProcedure;
                SCmd.Parameters.AddWithValue("@SiteID", SiteID);
                SqlDataAdapter SAD = new SqlDataAdapter(SCmd);
                DataTable DT = new DataTable();
                SCon.Open();
                SAD.Fill(DT);
                foreach (DataRow DRow in DT.Rows)
                {
                    EList.Add(new DeviceModel
                    {
                        Device_ID = Convert.ToInt32(DRow["DeviceID"]),
                        DeviceName = Convert.ToString(DRow["DeviceName"]),
                        Site_Name = Convert.ToString(DRow["SiteName"]),
                        Device_IMEI = Convert.ToString(DRow["IMEINumber"]),
                        SerialNumber = Convert.ToString(DRow["SerialNumber"]),
                        ModelName = Convert.ToString(DRow["ModelName"]),
                        UniqueIdentificationNo = Convert.ToString(DRow["UniqueIdentificationNo"]),
                        Companyname = Convert.ToString(DRow["Companyname"]),
                        MobileNumber = Convert.ToString(DRow["MobileNumber"]),
                        SIM1number = Convert.ToString(DRow["Sim1Number"]),
                        Description = Convert.ToString(DRow["Description"]),
                        Status1 = Convert.ToBoolean(DRow["Status"]),
                        Status = Convert.ToString(DRow["Status"])
                    }); ;

                }
                SCon.Close();
                return EList;

            }
        }
        #endregion

        #region  View Device Supervisor List
        /// <summary>
        /// View Device Supervisor List
        /// </summary>
        public List<DeviceModel> ViewDevicesSuperVisor(int SiteID)
        {

            // Calls the manager's site procedure with the supervisor's session SiteID, so
            // supervisors see the same rows a manager sees for that site.
            List<DeviceModel> EList = new List<DeviceModel>();
            using (SqlConnection SCon = new SqlConnection(strconnect))
            {
                SqlCommand SCmd = new SqlCommand("SP_ViewDeviceDetailsByManager", SCon);
                SCmd.CommandType = CommandType.StoredProcedure;
                SCmd.Parameters.AddWithValue("@SiteID", SiteID);
                SqlDataAdapter SAD = new SqlDataAdapter(SCmd);
                DataTable DT = new DataTable();
                SCon.Open();
                SAD.Fill(DT);
                foreach (DataRow DRow in DT.Rows)
                {
                    EList.Add(new DeviceModel
                    {
                        Device_ID = Convert.ToInt32(DRow["DeviceID"]),
                        DeviceName = Convert.ToString(DRow["DeviceName"]),
                        Site_Name = Convert.ToString(DRow["SiteName"]),
                        Device_IMEI = Convert.ToString(DRow["IMEINumber"]),
                        SerialNumber = Convert.ToString(DRow["SerialNumber"]),
                        ModelName = Convert.ToString(DRow["ModelName"]),
                        UniqueIdentificationNo = Convert.ToString(DRow["UniqueIdentificationNo"]),
                        Companyname = Convert.ToString(DRow["Companyname"]),
                        MobileNumber = Convert.ToString(DRow["MobileNumber"]),
                        SIM1number = Convert.ToString(DRow["Sim1Number"]),
                        Description = Convert.ToString(DRow["Description"]),
                        Status1 = Convert.ToBoolean(DRow["Status"]),
                        Status = Convert.ToString(DRow["Status"])
                    }); ;

                }
                SCon.Close();
                return EList;

            }
        }
        #endregion

        #region View Assing Device to operator
        /// <summary>
        /// View Assing Device to operator
        /// </summary>
        protected void OperatorAllocateDevice(int SiteID1, int UserID)
        {
            // Fills ViewBag with the first device allocated to the operator at the site, or with
            // placeholder text when there is none.
            try
            {
                // Checks the role again because the method reads session values itself. For any
                // other role, no ViewBag entry is set.
                if (Session["Designation"].ToString() == "Operator")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();

                    using (SqlConnection SCon = new SqlConnection(strconnect))
                    {
                        SqlCommand SCmd = new SqlCommand("SP_ViewAllocationToUSER", SCon);
                        SCmd.CommandType = CommandType.StoredProcedure;
                        #region pass perameter value
                        // @SiteID comes from the SiteID1 argument, so the field SiteID set above
                        // from the session does not change the query.
                        SCmd.Parameters.AddWithValue("@SiteID", SiteID1);
                        SCmd.Parameters.AddWithValue("@UserID", UserID);
                        #endregion
                        SqlDataAdapter DataAdapter = new SqlDataAdapter(SCmd);
                        DataTable dt = new DataTable();
                        // Fill opens and closes the connection by itself. The Open after it holds
                        // the connection open only until the Close below.
                        DataAdapter.Fill(dt);
                        SCon.Open();
                        #region if Device Avalble For Operartor
                        // Only the first allocation row is shown, and any further rows are
                        // ignored.
                        if (dt.Rows.Count > 0)
                        {
                            ViewBag.DeviceName = dt.Rows[0]["DeviceName"].ToString();
                            ViewBag.IMEINumber = dt.Rows[0]["IMEINumber"].ToString();
                            ViewBag.SerialNumber = dt.Rows[0]["SerialNumber"].ToString();
                            ViewBag.Unique_Identification_No = dt.Rows[0]["UniqueIdentificationNo"].ToString();
                            ViewBag.ModelName = dt.Rows[0]["ModelName"].ToString();
                            ViewBag.Companyname = dt.Rows[0]["Companyname"].ToString();
                            // ViewBag.SIMNumber is filled from the MobileNumber column.
                            ViewBag.SIMNumber = dt.Rows[0]["MobileNumber"].ToString();
                            ViewBag.SiteName = dt.Rows[0]["SiteName"].ToString();
                            ViewBag.SiteType = dt.Rows[0]["SiteTypename"].ToString();
                                                        
                        }
                        #endregion
                        #region if Device Not Avalble For Operartor
                        else
                        {
                            ViewBag.DeviceName = "Device Not Allocated";
                            ViewBag.IMEINumber = "Device Not Found";
                            ViewBag.SerialNumber = "Device Not Found";
                            ViewBag.Unique_Identification_No = "Device Not Found";
                            ViewBag.ModelName = "Device Not Found";
                            ViewBag.Companyname = "Device Not Found";
                            ViewBag.SIMNumber = "Device Not Found";
                            // With no allocation, the site name still shows, taken from the
                            // session.
                            ViewBag.SiteName = SiteName;
                            ViewBag.SiteType = "Device Not Found";
                        }
                        #endregion
                        SCon.Close();
                    }
                }
                else
                {
                    RedirectToAction("LogIn", "UserLogin");
                }
            }
            catch (Exception ex)
            {

                // Logs the failure under the session user name. The ViewBag entries set before the
                // error stay as they are.
                UserName = Session["UserName"].ToString(); ;
                string Message = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string Type = ex.GetType().Name;
                ErrorController ErrorController = new ErrorController();
                ErrorModel EModel = new ErrorModel();
                EModel.ErrorLine = Line;
                EModel.ErrorMessage = Message;
                EModel.ErrorMethodEvent = Method;
                EModel.ErrorPath = Path;
                EModel.ErrorType = Type;
                EModel.ErrUserName = UserName;
                ErrorController.AddError(EModel);

            }
        }
        #endregion

        #region Operator Information
        /// <summary>
        /// Fills ViewBag keys ending in 1, plus UserAddress and SiteAddress, with details of the
        /// operator and the operator's site. ViewDevice calls it before OperatorAllocateDevice, and
        /// the two methods write different keys.
        /// </summary>
        protected void OperatorInformation(int SiteID, int UserID)
        {
            try
            {
                if (Session["Designation"].ToString() == "Operator")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    // The parameter SiteID hides the field of the same name. This line therefore
                    // replaces the argument with the session SiteID, which is the value that
                    // reaches @SiteID, and the field keeps its earlier value.
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    using (SqlConnection SCon = new SqlConnection(strconnect))
                    {
                        SqlCommand SCmd = new SqlCommand("SP_ViewAllocationUserInfo", SCon);
                        SCmd.CommandType = CommandType.StoredProcedure;
                        #region pass perameter value
                        SCmd.Parameters.AddWithValue("@SiteID", SiteID);
                        SCmd.Parameters.AddWithValue("@UserID", UserID);
                        #endregion
                        SqlDataAdapter SAD = new SqlDataAdapter(SCmd);
                        DataTable dt = new DataTable();
                        SAD.Fill(dt);
                        SCon.Open();
                        #region If Operator Information Match
                        // When no row matches, none of these ViewBag keys is set, so the view sees
                        // null for each of them.
                        if (dt.Rows.Count > 0)
                        {
                            ViewBag.UserName1 = dt.Rows[0]["User_Name"].ToString();
                            ViewBag.EmailID1 = dt.Rows[0]["Email_ID"].ToString();
                            ViewBag.MobileNo1 = dt.Rows[0]["Mobil_No"].ToString();
                            // Designation11 holds the User_Type column.
                            ViewBag.Designation11 = dt.Rows[0]["User_Type"].ToString();
                            ViewBag.UserAddress = dt.Rows[0]["UserAddress"].ToString();
                            ViewBag.SiteName1 = dt.Rows[0]["Site_Name"].ToString();
                            ViewBag.SiteType1 = dt.Rows[0]["SiteTypename"].ToString();
                            ViewBag.SiteAddress = dt.Rows[0]["SiteAddress"].ToString();
                           

                        }
                        #endregion
                        SCon.Close();
                    }
                }
                else
                {
                    RedirectToAction("LogIn", "UserLogin");
                }
            }
            catch (Exception ex)
            {

                // Logs the failure under the session user name. The operator page still renders
                // afterwards, because ViewDevice goes on to its next call and its view.
                UserName = Session["UserName"].ToString(); ;
                string Message = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string Type = ex.GetType().Name;
                ErrorController ErrorController = new ErrorController();
                ErrorModel EModel = new ErrorModel();
                EModel.ErrorLine = Line;
                EModel.ErrorMessage = Message;
                EModel.ErrorMethodEvent = Method;
                EModel.ErrorPath = Path;
                EModel.ErrorType = Type;
                EModel.ErrUserName = UserName;
                ErrorController.AddError(EModel);

            }
        }
        #endregion
        #endregion

    }
}
