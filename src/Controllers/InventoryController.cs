/*
 * Manages device stock records and their allocation to sites, talking to SQL Server only through
 * stored procedures. Admin actions list, add, edit and delete inventory items, allocate quantities
 * to sites on the Distribution page, remove allocations and record scrapped devices. Manager and
 * Supervisor paths read inventory and distribution lists scoped to a site. Most actions first copy
 * the session's user name, id, site and designation into instance fields, because the write
 * procedures take those values as audit parameters. GetTotalCount, GetSiteTotal and
 * GetDistributeQunty return nothing and leave their result in fields, so a caller must run them
 * just before reading those fields. Most write paths and these count helpers catch exceptions and
 * hand the details to ErrorController.AddError.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using System.Web.Mvc;
using ParkingSystem.Models;
using System.Web.UI;
using System.Data;
using System.Configuration;
using System.Diagnostics;
using System.Data.OleDb;

namespace ParkingSystem.Controllers
{
    /// <summary>
    /// Keeps per-request working state in fields rather than locals, so helper methods and actions
    /// communicate through them. MVC by default builds a new controller for each request, so none
    /// of these values outlive the request that set them.
    /// </summary>
    public class InventoryController : Controller
    {
        SqlConnection con = new SqlConnection();
        /// <summary>
        /// Read from the DBConnection entry in the configuration when the controller is
        /// constructed. Every query method opens its own short-lived SqlConnection with this string
        /// inside a using block.
        /// </summary>
        string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        /// <summary>
        /// Reassigned by the using blocks in AddInventory, DeleteInventory and AddScrap, which
        /// dispose it when they end.
        /// </summary>
        SqlConnection DeviceCon = new SqlConnection();
        /// <summary>
        /// Shared command object, rebuilt from scratch by each write path before its parameters are
        /// added.
        /// </summary>
        SqlCommand DeviceCommand;
        /// <summary>
        /// Reader shared by the write paths that get a status row back. Each loop reads to the end,
        /// leaving the first column of the last row in result.
        /// </summary>
        SqlDataReader dr;
        /// <summary>
        /// The parsed status from result. A positive value selects the "saved" or "added" message,
        /// and anything else selects the alternate message.
        /// </summary>
        int Result;
        /// <summary>
        /// The next six fields are copies of the session values, refilled at the start of each
        /// action that needs them for audit parameters or for site filtering.
        /// </summary>
        int UserId;
        int SiteID;
        string result;
        string UserName;
        string SiteName;
        string Designation;

        /// <summary>
        /// Quantity of an inventory item already allocated across all sites, as set by
        /// GetTotalCount; it is 0 when the procedure returns an empty sum.
        /// </summary>
        int SUMTotalinventory;
        /// <summary>
        /// Unallocated stock computed in the Distribution POST as the item's Quantity minus
        /// SUMTotalinventory.
        /// </summary>
        int Instock;

        /// <summary>
        /// Quantity of an item allocated to one site, as set by GetDistributeQunty and reduced by
        /// the scrapped count in AddScrap.
        /// </summary>
        int SUMTotalDistri;
        int Instock1;
        int Onfield;
        /// <summary>
        /// Quantity already allocated to the chosen site for this item, as set by GetSiteTotal; 0
        /// means the site has no allocation yet.
        /// </summary>
        int SiteSUM;

        /// <summary>
        /// Set by DeleteDstribute from the InvestID column of the allocation row it loads.
        /// </summary>
        int Inventoryid;

        /// <summary>
        /// Working counts for AddScrap, filled from the posted model and recomputed before they are
        /// passed to SP_AddScrapDevice.
        /// </summary>
        int InstockSC;
        int OnFielsSC;
        int TotalSC; 
        
        /// <summary>
        /// Number of devices scrapped per request; AddScrap sets it to 1.
        /// </summary>
        int ScrapSC;

        /////////////////////////////////AddInventory//////////////////////////

        public ActionResult Index()
        {
            if (Session["UserName"] == null && Session["UserID"] == null && Session["Designation"] == null && Session["SiteID"] == null && Session["SiteName"] == null)
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
            else
            {
                // Loads the session identity into the fields before the view renders. The view
                // gets no model.
                UserName = Session["UserName"].ToString();
                UserId = Convert.ToInt32(Session["UserID"]);
                SiteID = Convert.ToInt32(Session["SiteID"]);
                SiteName = Session["SiteName"].ToString();
                Designation = Session["Designation"].ToString();
                return View();
            }
        }

        public ActionResult ViewInventory()
        {
            if (Session["UserName"] == null && Session["UserID"] == null && Session["Designation"] == null && Session["SiteID"] == null && Session["SiteName"] == null)
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
            else
            {
                // The designation comparison is an exact, case-sensitive string match. Any value
                // other than "Admin" is sent to the login page.
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();

                    // MVC HTML helpers prefer values already in ModelState over model values, so
                    // clearing it stops earlier posted input from showing in place of the fresh
                    // list.
                    ModelState.Clear();
                    return View(ViewALLDeviceInventory());

                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
        }

        /// <summary>
        /// Runs SP_ViewInventoryDetails and maps every returned row to an InventoryModel. Counts
        /// are kept as strings, and Status is read twice: as a bool into Status1 and as text into
        /// Status. Convert.ToString turns a database null into an empty string, while
        /// Convert.ToInt32 and Convert.ToBoolean throw on one.
        /// </summary>
        public List<InventoryModel> ViewALLDeviceInventory()
        {
            List<InventoryModel> mdeviceinfo1 = new List<InventoryModel>();
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                SqlCommand cmdg1 = new SqlCommand("SP_ViewInventoryDetails", con);   ///////Admin View Inventory
                cmdg1.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter dadg1 = new SqlDataAdapter(cmdg1);
                DataTable dtg1 = new DataTable();
                // Opening first means Fill leaves the connection open, and the explicit Close
                // below ends it. An adapter given a closed connection opens and closes it on its
                // own.
                con.Open();
                dadg1.Fill(dtg1);
                foreach (DataRow dr in dtg1.Rows)
                {
                    mdeviceinfo1.Add(new InventoryModel
                    {
                        Inve_ID = Convert.ToInt32(dr["ID"]),
                        InventoryName = Convert.ToString(dr["ProductName"]),
                        ModelName = Convert.ToString(dr["ModelName"]),
                        Companyname = Convert.ToString(dr["CompanyName"]),
                        Quantity = Convert.ToString(dr["Quantity"]),
                        Instock = Convert.ToString(dr["Instock"]),
                        Onfield  = Convert.ToString(dr["OnField"]),
                        Scrap = Convert.ToString(dr["Trash"]),
                        Total = Convert.ToString(dr["Total"]),                        
                        Description = Convert.ToString(dr["Description"]),
                        Date = Convert.ToString(dr["CreateDate"]),
                        Status1 = Convert.ToBoolean(dr["Status"]),
                        Status = Convert.ToString(dr["Status"]),
                    });
                }
                con.Close();
                return mdeviceinfo1;
            }
        }

        /// <summary>
        /// Shows the empty add form to Admin users only.
        /// </summary>
        public ActionResult AddInventory()
        {
            if (Session["UserName"] == null && Session["UserID"] == null && Session["Designation"] == null && Session["SiteID"] == null && Session["SiteName"] == null)
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
            else
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    ModelState.Clear();
                    return View();
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
        }

        /// <summary>
        /// Saves a new inventory item through SP_SaveInventoryDetails. The creator's name, site and
        /// designation go along as audit parameters, and the same form is rendered again with a
        /// result message.
        /// </summary>
        [HttpPost]
        public ActionResult AddInventory(InventoryModel Inventory)
        {
            // A missing Designation sends the request to login before anything else reads the
            // session.
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {

                if (Session["Designation"].ToString() == "Admin")
                {
                    // Only a model that passes its data-annotation checks is written. Otherwise
                    // the form is returned with its validation messages.
                    if (ModelState.IsValid)                                           //server side validation
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();

                        using (DeviceCon = new SqlConnection(strconnect))
                        {
                            DeviceCommand = new SqlCommand("SP_SaveInventoryDetails", DeviceCon);
                            DeviceCommand.Connection = DeviceCon;
                            DeviceCommand.CommandType = CommandType.StoredProcedure;
                            DeviceCommand.Parameters.AddWithValue("@ProductName", Inventory.InventoryName);
                            DeviceCommand.Parameters.AddWithValue("@ModelName", Inventory.ModelName);
                            DeviceCommand.Parameters.AddWithValue("@CompanyName", Inventory.Companyname);
                            DeviceCommand.Parameters.AddWithValue("@Quantity", Inventory.Quantity);
                            DeviceCommand.Parameters.AddWithValue("@Description", Inventory.Description);
                            DeviceCommand.Parameters.AddWithValue("@CreatedBy", UserName);
                            DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                            DeviceCommand.Parameters.AddWithValue("@Designation", Designation);

                            DeviceCon.Open();
                            // The procedure answers with a status row. For a single row with "1",
                            // result is "1" and Result is 1, which gives the success message. A
                            // "0" reports that the item already exists.
                            dr = DeviceCommand.ExecuteReader();
                            while (dr.Read())
                            {
                                result = dr[0].ToString();
                            }
                            Result = int.Parse(result);

                            if (Result > 0)
                            {
                                ViewBag.Message = "Device Inventory Details Save Successfully";
                                // Clearing ModelState only after a successful save makes the form
                                // render empty. On a duplicate, the user's input stays in the
                                // fields.
                                ModelState.Clear();
                            }
                            else
                            {
                                ViewBag.Message = "Device Inventory Details Details already Available";
                            }
                            DeviceCon.Close();
                        }
                    }
                    // The same view is returned whether or not validation passed, with the
                    // message, if any, carried in ViewBag.
                    return View();
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
            catch (Exception ex)
            {
                // In a trace built from a caught exception, the last frame is the method whose try
                // block caught it. The logged path, method and line therefore point at this
                // action, and path and line come back null and 0 when no symbol file is available.
                UserName = Session["UserName"].ToString();
                string Msg = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string filePath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int Lineno = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string ExceptionType = ex.GetType().Name;
                // ErrorController is created directly here, outside the MVC request pipeline, and
                // is used only to store the error record.
                ErrorController email = new ErrorController();
                email.AddError(new ErrorModel
                {
                    ErrorLine = Lineno,
                    ErrorMessage = Msg,
                    ErrorMethodEvent = Method,
                    ErrorPath = filePath,
                    ErrorType = ExceptionType,
                    ErrUserName = UserName,


                });
                // After logging, the add form is shown again without a message.
                return View();
            }

        }


        public ActionResult Clear()
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            // Both Admin and Manager pass this check. ModelState is cleared and the user is sent
            // to the inventory list.
            if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
            {
                ModelState.Clear();
                return RedirectToAction("ViewInventory");
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }

        public ActionResult ClearDistribute()
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
            {
                // Performs the same clear-and-redirect as Clear, reached from the distribution
                // screens.
                ModelState.Clear();
                return RedirectToAction("ViewInventory");
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }
        ///////////////////////////////EditInventory///////////////////////////////

        public ActionResult EditInventory(int id)
        {
            if (Session["UserName"] == null && Session["UserID"] == null && Session["Designation"] == null && Session["SiteID"] == null && Session["SiteName"] == null)
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
            else
            {
                // Loads one inventory item into the edit form, for Admin users only.
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    var V = new InventoryModel();
                    using (SqlConnection con = new SqlConnection(strconnect))
                    {
                        // The same BYID procedure also feeds the Distribution page. It takes the
                        // inventory ID as @ID.
                        SqlCommand cmd = new SqlCommand("SP_GetInventoryDetailsBYID", con);
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlDataAdapter sda = new SqlDataAdapter(cmd);
                        cmd.Parameters.AddWithValue("@ID", id);
                        DataTable dt = new DataTable();                //db get store in dt
                        sda.Fill(dt);
                        con.Open();

                        // When no row matches the id, V keeps its default values and the edit form
                        // renders blank.
                        if (dt.Rows.Count > 0)
                        {
                            // Only the first row is used; the value is converted to text and then
                            // parsed back into an int.
                            V.Inve_ID = Convert.ToInt32(dt.Rows[0]["ID"].ToString());
                            V.InventoryName = dt.Rows[0]["ProductName"].ToString();
                            V.ModelName = dt.Rows[0]["ModelName"].ToString();
                            V.Companyname = dt.Rows[0]["CompanyName"].ToString();
                            V.Quantity = dt.Rows[0]["Quantity"].ToString();
                            V.Instock = dt.Rows[0]["Instock"].ToString();
                            V.Scrap= dt.Rows[0]["Trash"].ToString();
                            V.Onfield  = dt.Rows[0]["OnField"].ToString();
                            V.Total  = dt.Rows[0]["Total"].ToString();
                            V.Description = dt.Rows[0]["Description"].ToString();
                            V.Status = dt.Rows[0]["Status"].ToString();
                        }
                        con.Close();
                    }
                    return View(V);
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
        }

        /// <summary>
        /// Updates an item through SP_UpdateInventoryDetails. It sends the edited fields, the
        /// status text and the updater's name, site and designation.
        /// </summary>
        [HttpPost]
        public ActionResult EditInventory(int id, InventoryModel Inventory1)
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    if (ModelState.IsValid)
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        using (SqlConnection con = new SqlConnection(strconnect))
                        {
                            SqlCommand cmd = new SqlCommand("SP_UpdateInventoryDetails", con);
                            cmd.Connection = con;
                            cmd.CommandType = CommandType.StoredProcedure;
                            // The row to update is identified by the route id, not by any ID
                            // carried in the posted model.
                            cmd.Parameters.AddWithValue("@Invent_ID", id);
                            cmd.Parameters.AddWithValue("@ProductName", Inventory1.InventoryName);
                            cmd.Parameters.AddWithValue("@ModelName", Inventory1.ModelName);
                            cmd.Parameters.AddWithValue("@CompanyName", Inventory1.Companyname);
                            cmd.Parameters.AddWithValue("@Quantity", Inventory1.Quantity);
                            cmd.Parameters.AddWithValue("@Description", Inventory1.Description);
                            cmd.Parameters.AddWithValue("@status", Inventory1.Status);
                            cmd.Parameters.AddWithValue("@updateby", UserName);
                            cmd.Parameters.AddWithValue("@SSitename", SiteName);
                            cmd.Parameters.AddWithValue("@Designation", Designation);
                            con.Open();
                            if ((cmd.ExecuteNonQuery()) < 0)
                            {
                                ViewBag.Message = "Device Inventory Details Update Successfully";
                                return RedirectToAction("ViewInventory");
                            }
                            else
                            {
                                ViewBag.Message = "Device Inventory Details Not Update Successfully";
                            }                            
                            con.Close();
                        }
                    }
                    // Falls through to the edit view without a model. The message set above is
                    // shown only when the view reads it from ViewBag.
                    return View();
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
            catch (Exception ex)
            {
                // Logs the failure in the same way as AddInventory, then renders the edit view
                // without a model.
                UserName = Session["UserName"].ToString();
                string Msg = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string filePath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int Lineno = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string ExceptionType = ex.GetType().Name;
                ErrorController email = new ErrorController();
                email.AddError(new ErrorModel
                {
                    ErrorLine = Lineno,
                    ErrorMessage = Msg,
                    ErrorMethodEvent = Method,
                    ErrorPath = filePath,
                    ErrorType = ExceptionType,
                    ErrUserName = UserName,


                });
                return View();
            }

        }

        /// <summary>
        /// Returns every site from SP_GetSiteName as DistributionModel objects with only SiteID and
        /// SiteName set. Distribution stores the list in ViewBag.SitedeptList as the source of the
        /// site picker.
        /// </summary>
        private List<DistributionModel> BindSiteDetails()
        {

            using (SqlConnection con = new SqlConnection(strconnect))
            {
                List<DistributionModel> blSaveinfo = new List<DistributionModel>();
                SqlCommand cmdi = new SqlCommand("SP_GetSiteName", con);
                cmdi.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter dai = new SqlDataAdapter(cmdi);
                DataTable dti = new DataTable();
                con.Open();
                dai.Fill(dti);

                for (int i = 0; i < dti.Rows.Count; i++)
                {

                    DistributionModel ojm = new DistributionModel();
                    // Site_ID is converted to text and then parsed, so a null Site_ID makes
                    // Convert.ToInt32 receive an empty string and throw a FormatException.
                    ojm.SiteID = Convert.ToInt32(dti.Rows[i]["Site_ID"].ToString());
                    ojm.SiteName = dti.Rows[i]["Site_Name"].ToString(); ;

                    blSaveinfo.Add(ojm);
                }

                con.Close();
                return blSaveinfo;
            }


        }


        /// <summary>
        /// Deletes an inventory item through SP_DeleteInventoryDetails. It accepts only POSTs that
        /// carry a valid anti-forgery token.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteInventory(int id)
        {
            if (Session["UserName"] == null && Session["UserID"] == null && Session["Designation"] == null && Session["SiteID"] == null && Session["SiteName"] == null)
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
            else
            {

                try
                {
                        if (Session["Designation"].ToString() == "Admin")
                        {
                            if (ModelState.IsValid)
                            {
                                UserName = Session["UserName"].ToString();
                                UserId = Convert.ToInt32(Session["UserID"]);
                                SiteName = Session["SiteName"].ToString();
                                Designation = Session["Designation"].ToString();

                                using (DeviceCon = new SqlConnection(strconnect))
                                {
                                    DeviceCommand = new SqlCommand("SP_DeleteInventoryDetails", DeviceCon);
                                    DeviceCommand.Connection = DeviceCon;
                                    DeviceCommand.CommandType = CommandType.StoredProcedure;
                                    // The procedure receives the item id and the acting user's
                                    // name, site and designation for its audit record.
                                    DeviceCommand.Parameters.AddWithValue("@Inve_ID", id);
                                    DeviceCommand.Parameters.AddWithValue("@updateby", UserName);
                                    DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                                    DeviceCommand.Parameters.AddWithValue("@Designation", Designation);
                                    DeviceCon.Open();

                                    if ((DeviceCommand.ExecuteNonQuery()) < 0)
                                    {
                                        ViewBag.Message = "Device Inventory Delete Successfully";
                                    }
                                    else
                                    {
                                        ViewBag.Message = "Device Inventory  NOT Delete Successfully";
                                    }
                                    DeviceCon.Close();
                                    // ModelState is cleared before the redirect so the inventory
                                    // list does not reuse posted values.
                                    ModelState.Clear();
                                }
                            }
                            return RedirectToAction("ViewInventory");
                        }
                        else
                        {
                            return RedirectToAction("LogIn", "UserLogin");
                        }
                    }

                catch (Exception ex)
                {
                    UserName = Session["UserName"].ToString();
                    string Msg = ex.Message;
                    StackTrace st = new StackTrace(ex, true);
                    string filePath = st.GetFrame(st.FrameCount - 1).GetFileName();
                    string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                    int Lineno = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                    string ExceptionType = ex.GetType().Name;
                    ErrorController email = new ErrorController();
                    email.AddError(new ErrorModel
                    {
                        ErrorLine = Lineno,
                        ErrorMessage = Msg,
                        ErrorMethodEvent = Method,
                        ErrorPath = filePath,
                        ErrorType = ExceptionType,
                        ErrUserName = UserName,


                    });
                    return View();
                }
            }
            
        }

        ////////////////////////////////DistributionController//////////////////////

        public ActionResult Distribution(int id)
        {
            if (Session["UserName"] == null && Session["UserID"] == null && Session["Designation"] == null && Session["SiteID"] == null && Session["SiteName"] == null)
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
            else
            {
                // Prepares the allocation page for one inventory item. Distribution_ID here holds
                // the inventory item's ID, not an allocation ID.
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    var V = new DistributionModel();
                    using (SqlConnection con = new SqlConnection(strconnect))
                    {

                        // This reuses the inventory lookup from EditInventory, so the page shows
                        // the item's Quantity, Instock, OnField, Total and Trash.
                        SqlCommand cmd = new SqlCommand("SP_GetInventoryDetailsBYID", con);
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlDataAdapter sda = new SqlDataAdapter(cmd);
                        cmd.Parameters.AddWithValue("@ID", id);
                        DataTable dt = new DataTable();                       //db data store in dt
                        sda.Fill(dt);
                        con.Open();
                        if (dt.Rows.Count > 0)
                        {

                            V.Distribution_ID = Convert.ToInt32(dt.Rows[0]["ID"].ToString());
                            V.InventoryName = dt.Rows[0]["ProductName"].ToString();
                            V.ModelName = dt.Rows[0]["ModelName"].ToString();
                            V.Companyname = dt.Rows[0]["CompanyName"].ToString();
                            V.Quantity = dt.Rows[0]["Quantity"].ToString();
                            V.Instock = dt.Rows[0]["Instock"].ToString();
                            V.Onfield = dt.Rows[0]["OnField"].ToString();
                            V.Total = dt.Rows[0]["Total"].ToString();
                            V.Scrap = dt.Rows[0]["Trash"].ToString();
                        }
                        con.Close();
                        // Fills the three things the page needs besides the item: the site picker,
                        // the allocated total (GetTotalCount puts it in ViewBag.TotalInventory)
                        // and the table of current allocations for this item.
                        ViewBag.SitedeptList = BindSiteDetails();
                        GetTotalCount(id);
                        ViewBag.DistributetList = BindDistributedDetails(id);
                    }
                    return View(V);
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
        }

        /// <summary>
        /// Sums what is already allocated for one inventory item through
        /// SP_GetTotalQuantityByInventory. The result goes both to SUMTotalinventory, for the
        /// Distribution POST arithmetic, and to ViewBag.TotalInventory, for display.
        /// </summary>
        public void GetTotalCount(int InvID)
        {
            try
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    using (SqlConnection con = new SqlConnection(strconnect))
                    {
                        DistributionModel getsum = new DistributionModel();//we have to created an object
                        SqlCommand cmd1 = new SqlCommand("SP_GetTotalQuantityByInventory", con);
                        cmd1.CommandType = CommandType.StoredProcedure;

                        cmd1.Parameters.AddWithValue("@ID", InvID);
                        SqlDataAdapter da = new SqlDataAdapter(cmd1);
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        con.Open();
                        if (dt.Rows.Count == 0)
                        {
                            SUMTotalinventory = Convert.ToInt32(dt.Rows[0]["SUMProductQunty"].ToString());
                            ViewBag.TotalInventory = dt.Rows[0]["SUMProductQunty"].ToString();
                        }
                        else if (dt.Rows[0]["SUMProductQunty"].ToString() == "")
                        {
                            ViewBag.TotalInventory = "0";
                            SUMTotalinventory = 0;
                        }
                        else
                        {
                            // For example, a SUMProductQunty of "30" sets ViewBag.TotalInventory
                            // to "30" and SUMTotalinventory to 30.
                            ViewBag.TotalInventory = dt.Rows[0]["SUMProductQunty"].ToString();
                            SUMTotalinventory = Convert.ToInt32(dt.Rows[0]["SUMProductQunty"].ToString());
                        }
                        con.Close();
                    }
                }
                else
                {
                    RedirectToAction("LogIn", "UserLogin");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so after a failure SUMTotalinventory keeps
                // whatever value it had before the call.
                UserName = Session["UserName"].ToString();
                string Msg = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string filePath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int Lineno = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string ExceptionType = ex.GetType().Name;
                ErrorController email = new ErrorController();
                email.AddError(new ErrorModel
                {
                    ErrorLine = Lineno,
                    ErrorMessage = Msg,
                    ErrorMethodEvent = Method,
                    ErrorPath = filePath,
                    ErrorType = ExceptionType,
                    ErrUserName = UserName,
                });
            }
        }

        /// <summary>
        /// Gets the quantity of one item already allocated to one named site through
        /// SP_GetSiteTotalByName and leaves it in SiteSUM. An empty sum counts as 0.
        /// </summary>
        public void GetSiteTotal(int ID, string sitename)
        {
            try
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    using (SqlConnection con = new SqlConnection(strconnect))
                    {
                        SqlCommand cmd11 = new SqlCommand("SP_GetSiteTotalByName", con);
                        cmd11.CommandType = CommandType.StoredProcedure;
                        cmd11.Parameters.AddWithValue("@InvID", ID);
                        cmd11.Parameters.AddWithValue("@Sitename", sitename);
                        SqlDataAdapter da1 = new SqlDataAdapter(cmd11);
                        DataTable dt1 = new DataTable();
                        da1.Fill(dt1);
                        con.Open();
                        if (dt1.Rows.Count == 0)
                        {
                            SiteSUM = Convert.ToInt32(dt1.Rows[0]["SiteSum"].ToString());
                        }
                        else if (dt1.Rows[0]["SiteSum"].ToString() == "")
                        {
                            SiteSUM = 0;
                            SiteSUM = 0;
                        }
                        else
                        {
                            // For example, a SiteSum of "10" sets SiteSUM to 10, which the
                            // Distribution POST adds to the new allocation.
                            SiteSUM = Convert.ToInt32(dt1.Rows[0]["SiteSum"].ToString());
                        }
                        con.Close();
                    }
                }
                else
                {
                    RedirectToAction("LogIn", "UserLogin");
                }
            }

            catch (Exception ex)
            {
                UserName = Session["UserName"].ToString();
                string Msg = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string filePath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int Lineno = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string ExceptionType = ex.GetType().Name;
                ErrorController email = new ErrorController();
                email.AddError(new ErrorModel
                {
                    ErrorLine = Lineno,
                    ErrorMessage = Msg,
                    ErrorMethodEvent = Method,
                    ErrorPath = filePath,
                    ErrorType = ExceptionType,
                    ErrUserName = UserName,
                });
            }
        }

        /// <summary>
        /// Allocates part of an item's unallocated stock to a site. It derives the new in-stock,
        /// on-field and total figures and sends them with the site's running quantity to
        /// SP_SaveDistibutionDetails1.
        /// </summary>
        [HttpPost]
        public ActionResult Distribution(int id, DistributionModel Dist1)
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {
                if (Session["Designation"].ToString() == "Admin")
                {

                    if (!ModelState.IsValid)
                    {
                        // "Please Select Site" is compared as the placeholder value of the site
                        // picker. Choosing it only sets a prompt message.
                        if (Dist1.SiteName == "Please Select Site")
                        {
                            ViewBag.Message = "Please Select Site For Device Allocation";
                        }
                        else
                        {
                            UserName = Session["UserName"].ToString();
                            UserId = Convert.ToInt32(Session["UserID"]);
                            SiteName = Session["SiteName"].ToString();
                            Designation = Session["Designation"].ToString();

                            string sitename; sitename = Dist1.SiteName;
                            // GetTotalCount must run before the comparison below, because it is
                            // what fills SUMTotalinventory for this item.
                            GetTotalCount(id);
                            int tqty;

                            // Quantity is text on the model, so a non-numeric value throws a
                            // FormatException here, and the catch block logs it.
                            tqty = Convert.ToInt32(Dist1.Quantity);
                            // Allocation needs Quantity to exceed what is already allocated. For
                            // example, Quantity 50 with 30 allocated gives Instock 20, while
                            // Quantity 50 with 50 allocated gives the out-of-stock message.
                            if (tqty > SUMTotalinventory)
                            {
                                Instock = tqty - SUMTotalinventory;
                                int Distotqty = Convert.ToInt32(Dist1.DistriQuanty);
                                Dist1.Instock = Convert.ToString(Instock);
                                // A request larger than the free stock is refused with a message.
                                // With Instock 20, a request of 25 stops here and a request of 5
                                // continues.
                                if (Distotqty > Instock)
                                {
                                    ViewBag.Message = "Check Distribution  In Stock/ OUT OF STOCK";
                                }
                                else
                                {

                                    if (Instock >= Distotqty)
                                    {
                                        using (SqlConnection con = new SqlConnection(strconnect))
                                        {
                                            // GetSiteTotal must run before SiteSUM is read below,
                                            // so that SiteSUM belongs to this item and site.
                                            GetSiteTotal(id, sitename);

                                            // With Instock 20 and a request of 5, Instock1 becomes
                                            // 15.
                                            Instock1 = Instock - Distotqty;
                                            // Both branches raise the on-field count by the new
                                            // allocation: 30 + 5 gives 35. Only when the site
                                            // already holds some of the item is SiteSUM added, so
                                            // @ProductQuantity carries the site's new running
                                            // total. With 10 already at the site, it becomes 15.
                                            if (SiteSUM == 0)
                                            {
                                                Onfield = SUMTotalinventory + Distotqty;
                                            }
                                            else
                                            {
                                                Onfield = SUMTotalinventory + Distotqty;
                                                Distotqty = Distotqty + SiteSUM;
                                            }
                                            // The total always equals the item's Quantity:
                                            // (Quantity - allocated - d) + (allocated + d). In the
                                            // example, 15 + 35 = 50.
                                            int total = Instock1 + Onfield;
                                            SqlCommand cmd3 = new SqlCommand("SP_SaveDistibutionDetails1", con);
                                            cmd3.Connection = con;
                                            cmd3.CommandType = CommandType.StoredProcedure;
                                            cmd3.Parameters.AddWithValue("@InvenID", id);
                                            cmd3.Parameters.AddWithValue("@SiteName", Dist1.SiteName);
                                            cmd3.Parameters.AddWithValue("@ProductQuantity", Distotqty);
                                            cmd3.Parameters.AddWithValue("@Createby", UserName);
                                            cmd3.Parameters.AddWithValue("@Total", total);
                                            cmd3.Parameters.AddWithValue("@Instock", Instock1);
                                            cmd3.Parameters.AddWithValue("@OnField", Onfield);
                                            cmd3.Parameters.AddWithValue("@SSitename", SiteName);
                                            cmd3.Parameters.AddWithValue("@Designation", Designation);
                                            con.Open();
                                            // The procedure returns a status row. The messages
                                            // treat a positive value as a newly saved allocation
                                            // and any other value as an update to the site's
                                            // existing one.
                                            dr = cmd3.ExecuteReader();
                                            while (dr.Read())
                                            {
                                                result = dr[0].ToString();
                                            }
                                            Result = int.Parse(result);

                                            if (Result > 0)
                                            {
                                                ViewBag.Message = "Distribution Details Save Successfully";
                                            }
                                            else
                                            {
                                                ViewBag.Message = "Distribution Details  Update Successfully";
                                            }
                                            con.Close();
                                        }
                                    }
                                    else
                                    {
                                        ViewBag.Message = "Distribution Out Of Stock";
                                    }
                                }
                            }
                            else
                            {
                                ViewBag.Message = "Distribution Out Of Stock";
                            }
                        }
                    }//////server side validation
                    // Recomputes the allocated total and the allocation table after the save, so
                    // the page shows the new figures. Clearing ModelState lets the form render
                    // from fresh values rather than the posted ones.
                    GetTotalCount(id);
                    ViewBag.DistributetList = BindDistributedDetails(id);
                    ModelState.Clear();
                    ViewBag.SitedeptList = BindSiteDetails();
                    Distribution(id);
                    // Returns the view without a model; the page reads its lists and totals from
                    // ViewBag.
                    return View();
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }

            }

            catch (Exception ex)
            {
                // Logs the failure in the same way as the other write paths, then renders the view
                // without a model.
                UserName = Session["UserName"].ToString();
                string Msg = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string filePath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int Lineno = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string ExceptionType = ex.GetType().Name;
                ErrorController email = new ErrorController();
                email.AddError(new ErrorModel
                {
                    ErrorLine = Lineno,
                    ErrorMessage = Msg,
                    ErrorMethodEvent = Method,
                    ErrorPath = filePath,
                    ErrorType = ExceptionType,
                    ErrUserName = UserName,


                });
                return View();
            }
        }

        /// <summary>
        /// Lists the allocations of one inventory item from SP_GetDistributionByInventID. Each
        /// entry carries the site name and the allocated quantity in DistriQuanty. Distribution
        /// shows this list in ViewBag.DistributetList.
        /// </summary>
        private List<DistributionModel> BindDistributedDetails(int ID)
        {

            using (SqlConnection con = new SqlConnection(strconnect))
            {
                List<DistributionModel> blSaveinfo = new List<DistributionModel>();
                SqlCommand cmdg1 = new SqlCommand("SP_GetDistributionByInventID", con);
                cmdg1.CommandType = CommandType.StoredProcedure;
                cmdg1.Parameters.AddWithValue("@InventoryID", ID);
                SqlDataAdapter dadg1 = new SqlDataAdapter(cmdg1);
                DataTable dtdg1 = new DataTable();
                con.Open();
                dadg1.Fill(dtdg1);
                for (int i = 0; i < dtdg1.Rows.Count; i++)
                {

                    DistributionModel ojm = new DistributionModel();
                    ojm.Distribution_ID = Convert.ToInt32(dtdg1.Rows[i]["ID"].ToString());
                    ojm.InventoryName = dtdg1.Rows[i]["ProductName"].ToString();
                    ojm.Companyname = dtdg1.Rows[i]["CompanyName"].ToString();
                    ojm.ModelName = dtdg1.Rows[i]["ModelName"].ToString();
                    ojm.SiteName = dtdg1.Rows[i]["SiteName"].ToString();
                    // ProductQuantity is converted to text and then parsed, so a null quantity
                    // throws a FormatException here.
                    ojm.DistriQuanty = Convert.ToInt32(dtdg1.Rows[i]["ProductQuantity"].ToString());

                    blSaveinfo.Add(ojm);
                }

                con.Close();
                return blSaveinfo;
            }


        }

        public ActionResult ViewDistribution()
        {
            if (Session["UserName"] == null && Session["UserID"] == null && Session["Designation"] == null && Session["SiteID"] == null && Session["SiteName"] == null)

            {
                return RedirectToAction("LogIn", "UserLogin");
            }
            else
            {
                // Admin sees every allocation. A Manager gets a picker of the sites linked to
                // their user id plus the allocations of their session site. A Supervisor gets only
                // the session site's allocations, with no picker.
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();

                    ModelState.Clear();
                    return View(ViewAllDistribution());

                }

                else if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();

                    ModelState.Clear();
                    ViewBag.SitedeptList = BindSiteDetailsByID1(UserId);
                    return View(ViewDistributionManager(SiteID));
                }
                else if (Session["Designation"].ToString() == "Supervisor")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();

                    ModelState.Clear();
                    return View(ViewDistributionManager(SiteID));
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
        }

        /// <summary>
        /// Runs SP_ViewDistributionDetails and maps each row. ProductQuantity is read twice: as an
        /// int into DistriQuanty and as text into SiteQuantity. Status is read both as a bool and
        /// as text.
        /// </summary>
        public List<DistributionModel> ViewAllDistribution()
        {
            List<DistributionModel> distriinfo = new List<DistributionModel>();//we have to created an object, object info is a list to savelist
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                SqlCommand cmdg1 = new SqlCommand("SP_ViewDistributionDetails", con);
                cmdg1.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter dadg1 = new SqlDataAdapter(cmdg1);
                DataTable dtg1 = new DataTable();
                con.Open();
                dadg1.Fill(dtg1);
                foreach (DataRow dr in dtg1.Rows)
                {
                    distriinfo.Add(new DistributionModel
                    {
                        Distribution_ID = Convert.ToInt32(dr["ID"]),
                        SiteID = Convert.ToInt32(dr["ID"]),
                        SiteName = Convert.ToString(dr["SiteName"]),
                        InventoryName = Convert.ToString(dr["ProductName"]),
                        ModelName = Convert.ToString(dr["ModelName"]),
                        Companyname = Convert.ToString(dr["CompanyName"]),
                        DistriQuanty = Convert.ToInt32(dr["ProductQuantity"]),
                        SiteQuantity = Convert.ToString(dr["ProductQuantity"]),
                        Scrap = Convert.ToString(dr["Trash"]),
                        Description = Convert.ToString(dr["Description"]),
                        Date = Convert.ToString(dr["CreateDate"]),
                        Status1 = Convert.ToBoolean(dr["Status"]),
                        Status = Convert.ToString(dr["Status"]),
                    });
                }
                con.Close();
            }
            return distriinfo;
        }
        ////////////////Delete//////////////////

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(int id, string sitename, string invt, string distq)
        {
            if (Session["UserName"] == null && Session["UserID"] == null && Session["Designation"] == null && Session["SiteID"] == null && Session["SiteName"] == null)
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
            else
            {
                // Removes one site allocation and returns its quantity to stock, for Admin users
                // only. The site name, inventory name and quantity arrive as form values alongside
                // the allocation id.
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();

                    // DeleteDstribute reports its own failures to the error log, and this action
                    // then redirects to the inventory list.
                    DeleteDstribute(id, sitename, invt, distq);
                    return RedirectToAction("ViewInventory", "Inventory");
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
        }

        /// <summary>
        /// Loads the allocation row, whose columns include the parent item's Instock, OnField and
        /// Total, and moves distq units from on-field back to in-stock through SP_DeleteDistribute.
        /// The total is left unchanged.
        /// </summary>
        public void DeleteDstribute(int id, string sitename, string invt, string distq)
        {
            try
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    DistributionModel u = new DistributionModel();
                    using (SqlConnection con = new SqlConnection(strconnect))
                    {
                        // SP_GetDistributionByID looks up the allocation by its own id. InvestID
                        // in the result links it to the inventory item.
                        SqlCommand cmdu = new SqlCommand("SP_GetDistributionByID", con);
                        cmdu.CommandType = CommandType.StoredProcedure;
                        SqlDataAdapter dau = new SqlDataAdapter(cmdu);
                        cmdu.Parameters.AddWithValue("@ID", id);
                        DataTable dtu = new DataTable();//db had a data and store
                        dau.Fill(dtu);
                        con.Open();

                        if (dtu.Rows.Count > 0)
                        {
                            u.Distribution_ID = Convert.ToInt32(dtu.Rows[0]["ID"].ToString());
                            u.InventoryName = dtu.Rows[0]["ProductName"].ToString();
                            u.ModelName = dtu.Rows[0]["ModelName"].ToString();
                            u.Companyname = dtu.Rows[0]["CompanyName"].ToString();
                            u.Quantity = dtu.Rows[0]["Quantity"].ToString();
                            u.Instock = dtu.Rows[0]["Instock"].ToString();
                            u.InvID = Convert.ToInt32(dtu.Rows[0]["InvestID"].ToString());
                            u.Onfield = dtu.Rows[0]["OnField"].ToString();
                            u.Total = dtu.Rows[0]["Total"].ToString();
                            u.Scrap = dtu.Rows[0]["Trash"].ToString();
                        }
                        con.Close();
                    }

                    Inventoryid = Convert.ToInt32(u.InvID);
                    int instock = Convert.ToInt32(u.Instock);
                    int total = Convert.ToInt32(u.Total);
                    int onfield = Convert.ToInt32(u.Onfield);
                    // distq comes from the form as text. Convert.ToInt32 turns null into 0 and
                    // throws a FormatException on non-numeric text, which the catch block logs.
                    int distqty = Convert.ToInt32(distq);
                    using (SqlConnection con = new SqlConnection(strconnect))
                    {

                        // For example, Instock 15, OnField 35 and distq 5 give Instock 20, OnField
                        // 30 and Total 50, the same total as before.
                        instock = instock + distqty;
                        onfield = onfield - distqty;
                        total = instock + onfield;

                        DeviceCommand = new SqlCommand("SP_DeleteDistribute", con);
                        DeviceCommand.Connection = con;
                        DeviceCommand.CommandType = CommandType.StoredProcedure;
                        DeviceCommand.Parameters.AddWithValue("@ID", id);
                        // The procedure receives the site and inventory names from the request
                        // together with the recomputed counts and the audit fields.
                        DeviceCommand.Parameters.AddWithValue("@Sitename", sitename);
                        DeviceCommand.Parameters.AddWithValue("@Invname", invt);
                        DeviceCommand.Parameters.AddWithValue("@Instock", instock);
                        DeviceCommand.Parameters.AddWithValue("@OnField", onfield);
                        DeviceCommand.Parameters.AddWithValue("@Total", total);
                        DeviceCommand.Parameters.AddWithValue("@updateby", UserName);
                        DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                        DeviceCommand.Parameters.AddWithValue("@Designation", Designation);
                        con.Open();
                        DeviceCommand.ExecuteNonQuery();
                        con.Close();
                        ViewBag.Message = "Distribution  Delete Successfully";
                    }
                }
                else
                {
                    RedirectToAction("LogIn", "UserLogin");
                }
            }

            catch (Exception ex)
            {
                UserName = Session["UserName"].ToString();
                string Msg = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string filePath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int Lineno = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string ExceptionType = ex.GetType().Name;
                ErrorController email = new ErrorController();
                email.AddError(new ErrorModel
                {
                    ErrorLine = Lineno,
                    ErrorMessage = Msg,
                    ErrorMethodEvent = Method,
                    ErrorPath = filePath,
                    ErrorType = ExceptionType,
                    ErrUserName = UserName,


                });
            }
        }

        /// <summary>
        /// Sums the quantity of one item, identified by name, allocated to one site, also
        /// identified by name, through SP_GetTotalQuantityByDistribute. The result is left in
        /// SUMTotalDistri, and an empty sum counts as 0.
        /// </summary>
        public void GetDistributeQunty(string Sitename, string Inv)
        {
            try
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    using (SqlConnection con = new SqlConnection(strconnect))
                    {
                        DistributionModel getsum = new DistributionModel();//we have to created an object
                        SqlCommand cmd2 = new SqlCommand("SP_GetTotalQuantityByDistribute", con);
                        cmd2.CommandType = CommandType.StoredProcedure;
                        cmd2.Parameters.AddWithValue("@Sitename", Sitename);
                        cmd2.Parameters.AddWithValue("@Invname", Inv);
                        SqlDataAdapter da2 = new SqlDataAdapter(cmd2);
                        DataTable dt2 = new DataTable();
                        da2.Fill(dt2);
                        con.Open();
                        if (dt2.Rows.Count == 0)
                        {
                            SUMTotalDistri = Convert.ToInt32(dt2.Rows[0]["SUMProductQunty"].ToString());
                        }
                        else if (dt2.Rows[0]["SUMProductQunty"].ToString() == "")
                        {
                            SUMTotalDistri = 0;
                        }
                        else
                        {
                            SUMTotalDistri = Convert.ToInt32(dt2.Rows[0]["SUMProductQunty"].ToString());
                        }
                        con.Close();
                    }
                }
                else
                {
                    RedirectToAction("LogIn", "UserLogin");
                }
            }
            catch (Exception ex)
            {
                UserName = Session["UserName"].ToString();
                string Msg = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string filePath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int Lineno = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string ExceptionType = ex.GetType().Name;
                ErrorController email = new ErrorController();
                email.AddError(new ErrorModel
                {
                    ErrorLine = Lineno,
                    ErrorMessage = Msg,
                    ErrorMethodEvent = Method,
                    ErrorPath = filePath,
                    ErrorType = ExceptionType,
                    ErrUserName = UserName,
                });
            }
        }
        ////////////Add Scrap/////////////////
        [HttpGet]
        public ActionResult AddScrap(int id, string Sitename, string Inve)
        {
            if (Session["UserName"] == null && Session["UserID"] == null && Session["Designation"] == null && Session["SiteID"] == null && Session["SiteName"] == null)
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
            else
            {
                // Loads the allocation chosen for scrapping, for Admin users only. It also fills
                // the device picker with the devices at that site.
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();

                    var V = new DistributionModel();
                    using (SqlConnection con = new SqlConnection(strconnect))
                    {

                        // SP_GetDistributionScrap is called with the allocation id, the site name
                        // and the inventory name. The row supplies the item counts and the SITEID
                        // shown on the form.
                        SqlCommand cmd = new SqlCommand("SP_GetDistributionScrap", con);
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlDataAdapter sda = new SqlDataAdapter(cmd);
                        cmd.Parameters.AddWithValue("@ID", id);
                        cmd.Parameters.AddWithValue("@SiteName", Sitename);
                        cmd.Parameters.AddWithValue("@InvName", Inve);
                        DataTable dt = new DataTable();                       //db data store in dt
                        sda.Fill(dt);
                        con.Open();
                        if (dt.Rows.Count > 0)
                        {

                            V.Distribution_ID = Convert.ToInt32(dt.Rows[0]["ID"].ToString());
                            V.InvID = Convert.ToInt32(dt.Rows[0]["InvestID"].ToString());
                            V.InventoryName = dt.Rows[0]["ProductName"].ToString();
                            V.ModelName = dt.Rows[0]["ModelName"].ToString();
                            V.Companyname = dt.Rows[0]["CompanyName"].ToString();
                            V.Quantity = dt.Rows[0]["Quantity"].ToString();
                            V.Instock = dt.Rows[0]["Instock"].ToString();
                            V.SiteID = Convert.ToInt32(dt.Rows[0]["SITEID"].ToString());
                            V.SiteName = dt.Rows[0]["SiteName"].ToString();
                            V.Onfield = dt.Rows[0]["OnField"].ToString();
                            V.Total = dt.Rows[0]["Total"].ToString();
                            V.Scrap = dt.Rows[0]["Trash"].ToString();
                        }
                        // BindDevice opens its own connection, so it runs independently of the one
                        // this block holds open.
                        ViewBag.devicelist = BindDevice(Sitename);
                        con.Close();
                    }
                    return View(V);
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }

            }
            
        }

        /// <summary>
        /// Returns the devices at a named site from SP_DeviceDetailsBySiteName, each with its id,
        /// number and name, for the AddScrap device picker.
        /// </summary>
        private List<DistributionModel> BindDevice(string sitename)
        {

            using (SqlConnection con = new SqlConnection(strconnect))
            {
                List<DistributionModel> blSaveinfo = new List<DistributionModel>();
                SqlCommand cmdu = new SqlCommand("SP_DeviceDetailsBySiteName", con);
                cmdu.CommandType = CommandType.StoredProcedure;
                cmdu.Parameters.AddWithValue("@SiteName", sitename);
                SqlDataAdapter dau = new SqlDataAdapter(cmdu);
                DataTable dtu = new DataTable();
                con.Open();
                dau.Fill(dtu);
                for (int i = 0; i < dtu.Rows.Count; i++)
                {

                    DistributionModel ojm = new DistributionModel();
                    ojm.DeviceID = Convert.ToInt32(dtu.Rows[i]["DeviceID"].ToString());
                    ojm.DeviceNumber = dtu.Rows[i]["DeviceNumber"].ToString();
                    ojm.DeviceName = dtu.Rows[i]["DeviceName"].ToString(); ;

                    blSaveinfo.Add(ojm);
                }

                con.Close();
                return blSaveinfo;
            }


        }

        /// <summary>
        /// Records one scrapped device for an item at a site. It moves one unit out of the on-field
        /// count and lowers the site's allocated count, then calls SP_AddScrapDevice.
        /// </summary>
        public ActionResult AddScrap(DistributionModel Dist)
        {
            if (Session["UserName"] == null && Session["UserID"] == null && Session["Designation"] == null && Session["SiteID"] == null && Session["SiteName"] == null)
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
            else
            {

                try
                {
                    if (Session["Designation"].ToString() == "Admin")
                    {
                        if (ModelState.IsValid)
                        {
                            // Both checks are exact comparisons: one against the device picker's
                            // placeholder text and one against an empty reason string. Either
                            // match only sets a prompt message.
                            if (Dist.DeviceName == "Please Select Device" || Dist.ReasonScrap == "")
                            {
                                ViewBag.Message = "Please Select Device For Scrap";
                            }
                            else
                            {
                                UserName = Session["UserName"].ToString();
                                UserId = Convert.ToInt32(Session["UserID"]);
                                SiteID = Convert.ToInt32(Session["SiteID"]);
                                SiteName = Session["SiteName"].ToString();
                                Designation = Session["Designation"].ToString();

                                string inv;
                                inv = Dist.InventoryName;
                                string sitename;
                                sitename = Dist.SiteName;

                                using (DeviceCon = new SqlConnection(strconnect))
                                {
                                    // Must run before SUMTotalDistri is read below, so that the
                                    // count belongs to this site and inventory name.
                                    GetDistributeQunty(sitename, inv);
                                    ScrapSC = 1;

                                    // The starting counts come from the posted model, and each is
                                    // converted with Convert.ToInt32.
                                    OnFielsSC = Convert.ToInt32(Dist.Onfield);
                                    InstockSC = Convert.ToInt32(Dist.Instock);
                                    TotalSC = Convert.ToInt32(Dist.Total);

                                    // For example, Onfield 35, Instock 15 and a site count of 10
                                    // give OnField 34, Total 15 + 34 + 1 = 50 and ProductCount 9.
                                    // The total still includes the scrapped unit.
                                    OnFielsSC = OnFielsSC - ScrapSC;

                                    TotalSC = InstockSC + OnFielsSC + ScrapSC;
                                    SUMTotalDistri = SUMTotalDistri - ScrapSC;

                                    DeviceCommand = new SqlCommand("SP_AddScrapDevice", DeviceCon);
                                    DeviceCommand.Connection = DeviceCon;
                                    DeviceCommand.CommandType = CommandType.StoredProcedure;
                                    DeviceCommand.Parameters.AddWithValue("@SiteName", Dist.SiteName);
                                    DeviceCommand.Parameters.AddWithValue("@InventoryName", Dist.InventoryName);
                                    DeviceCommand.Parameters.AddWithValue("@ScrapCount", ScrapSC);
                                    DeviceCommand.Parameters.AddWithValue("@DeviceName", Dist.DeviceName);

                                    DeviceCommand.Parameters.AddWithValue("@Total", TotalSC);
                                    DeviceCommand.Parameters.AddWithValue("@OnField", OnFielsSC); 
                                    DeviceCommand.Parameters.AddWithValue("@Instock", InstockSC);
                                    DeviceCommand.Parameters.AddWithValue("@ProductCount", SUMTotalDistri);
                                    DeviceCommand.Parameters.AddWithValue("@Reason", Dist.ReasonScrap);
                                    DeviceCommand.Parameters.AddWithValue("@Createby", UserName);
                                    DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                                    DeviceCommand.Parameters.AddWithValue("@Designation", Designation);
                                    DeviceCon.Open();
                                    // The status row's positive value maps to "added" and any
                                    // other value maps to "updated", matching how the allocation
                                    // save reports its result.
                                    dr = DeviceCommand.ExecuteReader();
                                    while (dr.Read())
                                    {
                                        result = dr[0].ToString();
                                    }
                                    Result = int.Parse(result);
                                    if (Result > 0)
                                    {
                                        ViewBag.Message = "Device Added Scrap Successfully";
                                        ModelState.Clear();
                                    }
                                    else
                                    {
                                        ViewBag.Message = "Device Updated Scrap Successfully";
                                    }
                                    DeviceCon.Close();
                                }
                                // The device picker is rebuilt after the save so the returned form
                                // still has its options.
                                ViewBag.devicelist = BindDevice(sitename);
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
                    // Logs the failure in the same way as the other write paths, then renders the
                    // view without a model.
                    UserName = Session["UserName"].ToString();
                    string Msg = ex.Message;
                    StackTrace st = new StackTrace(ex, true);
                    string filePath = st.GetFrame(st.FrameCount - 1).GetFileName();
                    string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                    int Lineno = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                    string ExceptionType = ex.GetType().Name;
                    ErrorController email = new ErrorController();
                    email.AddError(new ErrorModel
                    {
                        ErrorLine = Lineno,
                        ErrorMessage = Msg,
                        ErrorMethodEvent = Method,
                        ErrorPath = filePath,
                        ErrorType = ExceptionType,
                        ErrUserName = UserName,


                    });
                    return View();
                }
            }

        }

     
        public ActionResult ViewinventoryManager()
        {
            if (Session["UserName"] == null && Session["UserID"] == null && Session["Designation"] == null && Session["SiteID"] == null && Session["SiteName"] == null)
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
            else
            {
                // Only a Manager reaches this list. The picker holds the sites linked to the
                // manager's user id, and the table starts with the session site's inventory.
                if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    ModelState.Clear();
                    ViewBag.SitedeptList = BindSiteDetailsByID(UserId);
                    return View(ViewDeviceInventoryManager(SiteID));
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
        }

        

        /// <summary>
        /// Runs SP_ViewInventoryDetailsManager for one site and maps its rows the same way as the
        /// admin list, adding SiteName.
        /// </summary>
        public List<InventoryModel> ViewDeviceInventoryManager(int SiteID)
        {
            List<InventoryModel> mdeviceinfo1 = new List<InventoryModel>();//we have to created an object, object info is a list to savelist
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                SqlCommand cmdg1 = new SqlCommand("SP_ViewInventoryDetailsManager", con);
                cmdg1.CommandType = CommandType.StoredProcedure;
                cmdg1.Parameters.AddWithValue("@SiteID", SiteID);
                SqlDataAdapter dadg1 = new SqlDataAdapter(cmdg1);
                DataTable dtg1 = new DataTable();
                con.Open();
                dadg1.Fill(dtg1);
                foreach (DataRow dr in dtg1.Rows)
                {
                    mdeviceinfo1.Add(new InventoryModel
                    {
                        Inve_ID = Convert.ToInt32(dr["ID"]),
                        InventoryName = Convert.ToString(dr["ProductName"]),
                        ModelName = Convert.ToString(dr["ModelName"]),
                        Companyname = Convert.ToString(dr["CompanyName"]),
                        Quantity = Convert.ToString(dr["Quantity"]),

                        Instock = Convert.ToString(dr["Instock"]),
                        Onfield = Convert.ToString(dr["OnField"]),
                        Scrap = Convert.ToString(dr["Trash"]),
                        Total = Convert.ToString(dr["Total"]),

                        Description = Convert.ToString(dr["Description"]),
                        Date = Convert.ToString(dr["CreateDate"]),
                        SiteName = Convert.ToString(dr["SiteName"]),
                        Status1 = Convert.ToBoolean(dr["Status"]),
                        Status = Convert.ToString(dr["Status"]),
                    });
                }
                con.Close();
            }
            return mdeviceinfo1;
        }

        /// <summary>
        /// Returns the sites linked to a user from SP_GetSiteNameByUserID as InventoryModel
        /// objects, with Site_ID and SiteName set.
        /// </summary>
        public List<InventoryModel> BindSiteDetailsByID(int UserID)
        {

          using (SqlConnection con = new SqlConnection(strconnect))
          {
            List<InventoryModel> blSaveinfo = new List<InventoryModel>();
            SqlCommand cmdi = new SqlCommand("SP_GetSiteNameByUserID", con);
            cmdi.CommandType = CommandType.StoredProcedure;
            cmdi.Parameters.AddWithValue("@UserID ", UserID);
            SqlDataAdapter dai = new SqlDataAdapter(cmdi);
            DataTable dti = new DataTable();
            con.Open();
            dai.Fill(dti);
            for (int i = 0; i < dti.Rows.Count; i++)
            {
                InventoryModel ojm = new InventoryModel();
                ojm.Site_ID = Convert.ToInt32(dti.Rows[i]["Site_ID"].ToString());
                ojm.SiteName = dti.Rows[i]["Site_Name"].ToString(); ;
                blSaveinfo.Add(ojm);
            }

            con.Close();
            return blSaveinfo;
            }


        }
        /// <summary>
        /// Handles the manager's site switch on the inventory page and returns only the table
        /// partial. Its data goes in ViewBag.Inventorytlist.
        /// </summary>
        public PartialViewResult GetRecordInventory(int SiteID1)
        {
            if (Session["UserName"] == null && Session["UserID"] == null && Session["Designation"] == null && Session["SiteID"] == null && Session["SiteName"] == null)
            {
                return PartialView("ViewinventoryManager");
            }
            else
            {
                if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    List<InventoryModel> managerSites = BindSiteDetailsByID(UserId);
                    ViewBag.SitedeptList = managerSites;
                    // Inventory is loaded only for a site on the manager's own list. For example,
                    // with sites 3 and 7 linked, a request for site 5 gets an empty table.
                    if (managerSites.Exists(s => s.Site_ID == SiteID1))
                    {
                        ViewBag.Inventorytlist = ViewDeviceInventoryManager(SiteID1);
                    }
                    else
                    {
                        ViewBag.Inventorytlist = new List<InventoryModel>();
                    }
                    return PartialView("_GetRecordInventory");
                }
                else
                {
                    // A non-Manager receives the ViewinventoryManager partial with no model.
                    return PartialView("ViewinventoryManager");
                }
            }
        }

        /// <summary>
        /// Runs SP_ViewDistributionDetailsManger for one site and maps its rows the same way as
        /// ViewAllDistribution.
        /// </summary>
        public List<DistributionModel> ViewDistributionManager(int SiteID)
        {
            List<DistributionModel> distriinfo = new List<DistributionModel>();//we have to created an object, object info is a list to savelist
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                SqlCommand cmdg1 = new SqlCommand("SP_ViewDistributionDetailsManger", con);
                cmdg1.CommandType = CommandType.StoredProcedure;
                cmdg1.Parameters.AddWithValue("@SiteID", SiteID);
                SqlDataAdapter dadg1 = new SqlDataAdapter(cmdg1);
                DataTable dtg1 = new DataTable();
                con.Open();
                dadg1.Fill(dtg1);
                foreach (DataRow dr in dtg1.Rows)
                {
                    distriinfo.Add(new DistributionModel
                    {
                        Distribution_ID = Convert.ToInt32(dr["ID"]),
                        SiteID = Convert.ToInt32(dr["ID"]),
                        SiteName = Convert.ToString(dr["SiteName"]),
                        InventoryName = Convert.ToString(dr["ProductName"]),
                        ModelName = Convert.ToString(dr["ModelName"]),
                        Companyname = Convert.ToString(dr["CompanyName"]),
                        DistriQuanty = Convert.ToInt32(dr["ProductQuantity"]),
                        SiteQuantity = Convert.ToString(dr["ProductQuantity"]),
                        Scrap = Convert.ToString(dr["Trash"]),
                        Description = Convert.ToString(dr["Description"]),
                        Date = Convert.ToString(dr["CreateDate"]),
                        Status1 = Convert.ToBoolean(dr["Status"]),
                        Status = Convert.ToString(dr["Status"]),
                    });
                }
                con.Close();
            }
            return distriinfo;
        }

        /// <summary>
        /// Works like GetRecordInventory for the distribution table. The site check reads SiteID
        /// from BindSiteDetailsByID1's DistributionModel list, and the data goes in
        /// ViewBag.Distributetlist.
        /// </summary>
        public PartialViewResult GetRecordDistribution(int SiteID1)
        {
            if (Session["UserName"] == null && Session["UserID"] == null && Session["Designation"] == null && Session["SiteID"] == null && Session["SiteName"] == null)
            {
                return PartialView("ViewinventoryManager");
            }
            else
            {
                if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    List<DistributionModel> managerSites = BindSiteDetailsByID1(UserId);
                    ViewBag.SitedeptList = managerSites;
                    // A site the manager is not linked to yields an empty list instead of another
                    // site's allocations.
                    if (managerSites.Exists(s => s.SiteID == SiteID1))
                    {
                        ViewBag.Distributetlist = ViewDistributionManager(SiteID1);
                    }
                    else
                    {
                        ViewBag.Distributetlist = new List<DistributionModel>();
                    }
                    return PartialView("_GetRecordDistribution");
                }
                else
                {
                    return PartialView("ViewinventoryManager");
                }
            }
        }

        /// <summary>
        /// Runs the same procedure as BindSiteDetailsByID but builds DistributionModel objects with
        /// SiteID, which is the type and property the distribution views and the Exists check use.
        /// </summary>
        public List<DistributionModel> BindSiteDetailsByID1(int UserID)
        {

            using (SqlConnection con = new SqlConnection(strconnect))
            {
                List<DistributionModel> blSaveinfo = new List<DistributionModel>();
                SqlCommand cmdi = new SqlCommand("SP_GetSiteNameByUserID", con);
                cmdi.CommandType = CommandType.StoredProcedure;
                cmdi.Parameters.AddWithValue("@UserID ", UserID);
                SqlDataAdapter dai = new SqlDataAdapter(cmdi);
                DataTable dti = new DataTable();
                con.Open();
                dai.Fill(dti);
                for (int i = 0; i < dti.Rows.Count; i++)
                {
                    DistributionModel ojm = new DistributionModel();
                    ojm.SiteID = Convert.ToInt32(dti.Rows[i]["Site_ID"].ToString());
                    ojm.SiteName = dti.Rows[i]["Site_Name"].ToString(); ;
                    blSaveinfo.Add(ojm);
                }

                con.Close();
                return blSaveinfo;
            }
        }
        

    }
}
