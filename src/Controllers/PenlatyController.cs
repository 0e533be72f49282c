/*
 * Serves the penalty pages of a parking system for two roles read from the session. Admin works on
 * every penalty and sees the full site list. Manager is limited to the sites returned for his user
 * ID. Each action checks the session and copies user, site and role values into instance fields.
 * It then calls stored procedures over a new connection built from the DBConnection string and
 * maps the result rows into Penlaty objects, which serve both as penalty records and as site
 * dropdown entries. Manager edit and delete first call ManagerOwnsPenalty, which reads the UserId
 * field, so that field must be set before the call.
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
    public class PenlatyController : Controller
    {
        #region Fields Declaration
        /// <summary>
        /// Command and reader shared by the add and delete actions within one request; each is
        /// reassigned before use, so no value carries meaning between actions.
        /// </summary>
        SqlCommand DeviceCommand;
        SqlDataReader dr;
        /// <summary>
        /// Integer form of the first column of the last row returned by SP_SavePenaltyDetails; a
        /// value above zero means the insert happened.
        /// </summary>
        private int Result;
        /// <summary>
        /// Set from Session["UserID"] by each action before it is used; ManagerOwnsPenalty and
        /// BindSiteDetailsByID calls depend on it already holding the current user's ID.
        /// </summary>
        private int UserId;
        private int SiteID;
        /// <summary>
        /// Raw text of the save procedure's result column, later parsed into Result.
        /// </summary>
        private string result;
        private string UserName, SiteName, Designation;
        /// <summary>
        /// Read when the controller is constructed. If the DBConnection entry is absent, the
        /// indexer returns null and ToString throws, so no action can run.
        /// </summary>
        private string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        /// <summary>
        /// Reassigned by the using blocks in AddPenalty and DeletePenalty, which dispose it at the
        /// end of each block.
        /// </summary>
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();
        #endregion

        #region ViewPenalty
        /// <summary>
        /// Landing page: with a session present it fills the user fields and renders the view with
        /// no model; otherwise it sends the user to the login page.
        /// </summary>
        public ActionResult Index()
        {
            // The block is entered when at least one of the five session keys is set.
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
                return RedirectToAction("LogIn", "UserLogin");
            }
        }
        #region View Penalty
        /// <summary>
        /// Chooses the penalty list by role. Admin gets every penalty. Manager gets the penalties
        /// of the site held in Session["SiteID"], plus the list of all his sites in
        /// ViewBag.SitedeptList1 for the site picker that GetPenaltyDetails serves. Any other role
        /// goes to login.
        /// </summary>
        public ActionResult ViewPenalty()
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
                    // Drops posted values so the list view renders from the model only.
                    ModelState.Clear();
                    return View(ViewALLPenalty());
                }
                else if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    ModelState.Clear();
                    ViewBag.SitedeptList1 = BindSiteDetailsByID(UserId);
                    // Only the session site is listed at first; other sites of the manager are
                    // loaded later through GetPenaltyDetails.
                    return View(ViewPenaltyManager(SiteID));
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
        /// Runs SP_ViewPenaltyDetails with no parameters and maps every row into a Penlaty, giving
        /// an empty list when the procedure returns no rows.
        /// </summary>
        public List<Penlaty> ViewALLPenalty()
        {
            List<Penlaty> employee1 = new List<Penlaty>();
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                SqlDataAdapter sda = new SqlDataAdapter("SP_ViewPenaltyDetails", con);
                sda.SelectCommand.CommandType = CommandType.StoredProcedure;
                DataTable dtbl = new DataTable();
                con.Open();
                // The whole result is buffered into the DataTable, so the connection can be closed
                // before the rows are mapped.
                sda.Fill(dtbl);
                con.Close();
                foreach (DataRow dr1 in dtbl.Rows)
                {
                    employee1.Add(new Penlaty
                    {
                        Penlaty_ID = Convert.ToInt32(dr1["Penalty_ID"]),
                        PenaltyName = Convert.ToString(dr1["Penalty_Type"]),
                        SiteName = Convert.ToString(dr1["SiteName"]),
                        Charges = Convert.ToString(dr1["Charges"]),
                        Reason = Convert.ToString(dr1["Reason"]),
                        Description = Convert.ToString(dr1["Description"]),
                        Status1 = Convert.ToBoolean(dr1["Status"]),
                        Status = Convert.ToString(dr1["Status"])

                    });
                }
                con.Close();
            }
            return employee1;
        }
        /// <summary>
        /// Builds the Admin site dropdown from SP_GetSiteName. Only Site_ID and SiteName are filled
        /// on each Penlaty; the column is read as Site_Name here, unlike the SiteName column of
        /// penalty rows.
        /// </summary>
        private List<Penlaty> BindSiteDetails()
        {
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                List<Penlaty> employee = new List<Penlaty>();
                SqlDataAdapter sda = new SqlDataAdapter("SP_GetSiteName", con);
                sda.SelectCommand.CommandType = CommandType.StoredProcedure;
                DataTable dtbl = new DataTable();
                con.Open();
                sda.Fill(dtbl);
                for (int i = 0; i < dtbl.Rows.Count; i++)
                {
                    Penlaty rw = new Penlaty();
                    // Site_ID goes through ToString before Convert.ToInt32, so a non-numeric or
                    // empty value throws FormatException.
                    rw.Site_ID = Convert.ToInt32(dtbl.Rows[i]["Site_ID"].ToString());
                    rw.SiteName = dtbl.Rows[i]["Site_Name"].ToString();
                    employee.Add(rw);
                }
                con.Close();
                return employee;
            }
        }
        #endregion
        #region Add Penalty  
        /// <summary>
        /// Shows the empty add form. Admin gets every site in ViewBag.SitedeptList, and Manager
        /// gets only the sites linked to his user ID, so the dropdown limits where a manager can
        /// add.
        /// </summary>
        public ActionResult AddPenalty()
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
                    ModelState.Clear();
                    ViewBag.SitedeptList = BindSiteDetails();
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
        /// Saves a new penalty. The Admin and Manager branches run the same SP_SavePenaltyDetails
        /// call and differ only in which site list is bound back to the view. Any exception in
        /// either branch is logged and the form is shown again.
        /// </summary>
        [HttpPost]
        public ActionResult AddPenalty(Penlaty Penlaty1)
        {
            // Only Designation is checked here; UserName, UserID and SiteName are read with
            // ToString inside the try, so a missing value there ends in the catch block.
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    if (ModelState.IsValid)
                    {
                        // "Please Select Site" is the dropdown's placeholder text. When it arrives
                        // as the site, nothing is saved and the form returns with a prompt.
                        if (Penlaty1.SiteName == "Please Select Site")
                        {
                            ViewBag.Message = "Please Select Site For Pass";
                        }
                        else
                        {
                            using (DeviceCon = new SqlConnection(strconnect))
                            {
                                DeviceCommand = new SqlCommand("SP_SavePenaltyDetails", DeviceCon);
                                DeviceCommand.Connection = DeviceCon;
                                DeviceCommand.CommandType = CommandType.StoredProcedure;
                                // All values are sent as strings. @SiteName is the site chosen on
                                // the form, while @SSitename, @CreatedBy and @Designation describe
                                // the logged-in user from the session.
                                DeviceCommand.Parameters.AddWithValue("@Penalty_Type", Convert.ToString(Penlaty1.PenaltyName));
                                DeviceCommand.Parameters.AddWithValue("@SiteName", Convert.ToString(Penlaty1.SiteName));
                                DeviceCommand.Parameters.AddWithValue("@Charges", Convert.ToString(Penlaty1.Charges));
                                DeviceCommand.Parameters.AddWithValue("@Reason", Convert.ToString(Penlaty1.Reason));
                                DeviceCommand.Parameters.AddWithValue("@Description", Convert.ToString(Penlaty1.Description));
                                DeviceCommand.Parameters.AddWithValue("@CreatedBy", Convert.ToString(UserName));
                                DeviceCommand.Parameters.AddWithValue("@SSitename", Convert.ToString(SiteName));
                                DeviceCommand.Parameters.AddWithValue("@Designation", Convert.ToString(Designation));
                                DeviceCon.Open();
                                dr = DeviceCommand.ExecuteReader();

                                // Keeps column 0 of the last row read; result is only assigned
                                // inside this loop, so if the procedure returns no row it stays
                                // null and int.Parse throws into the catch block.
                                while (dr.Read())
                                {
                                    result = dr[0].ToString();
                                }
                                Result = int.Parse(result);
                                // Example: a returned "1" saves and clears the form, while "0" or
                                // "-1" shows the already-available message with the entered values
                                // kept.
                                if (Result > 0)
                                {
                                    ViewBag.Message = "Penlaty Details Save Successfully";
                                    // Clearing ModelState makes the re-rendered form come up blank
                                    // instead of echoing the saved values.
                                    ModelState.Clear();
                                }
                                else
                                {
                                    ViewBag.Message = "Penlaty Details Details already Available";
                                }
                                DeviceCon.Close();
                            }
                        }
                    }
                    // The dropdown is rebound on every path, because the view needs it whether the
                    // save ran, failed validation or hit the placeholder.
                    ViewBag.SitedeptList = BindSiteDetails();
                    return View();
                }
                else if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    if (ModelState.IsValid)
                    {
                        if (Penlaty1.SiteName == "Please Select Site")
                        {
                            ViewBag.Message = "Please Select Site For Pass";
                        }
                        else
                        {
                            using (DeviceCon = new SqlConnection(strconnect))
                            {
                                DeviceCommand = new SqlCommand("SP_SavePenaltyDetails", DeviceCon);
                                DeviceCommand.Connection = DeviceCon;
                                DeviceCommand.CommandType = CommandType.StoredProcedure;
                                DeviceCommand.Parameters.AddWithValue("@Penalty_Type", Convert.ToString(Penlaty1.PenaltyName));
                                DeviceCommand.Parameters.AddWithValue("@SiteName", Convert.ToString(Penlaty1.SiteName));
                                DeviceCommand.Parameters.AddWithValue("@Charges", Convert.ToString(Penlaty1.Charges));
                                DeviceCommand.Parameters.AddWithValue("@Reason", Convert.ToString(Penlaty1.Reason));
                                DeviceCommand.Parameters.AddWithValue("@Description", Convert.ToString(Penlaty1.Description));
                                DeviceCommand.Parameters.AddWithValue("@CreatedBy", Convert.ToString(UserName));
                                DeviceCommand.Parameters.AddWithValue("@SSitename", Convert.ToString(SiteName));
                                DeviceCommand.Parameters.AddWithValue("@Designation", Convert.ToString(Designation));
                                DeviceCon.Open();
                                dr = DeviceCommand.ExecuteReader();

                                while (dr.Read())
                                {
                                    result = dr[0].ToString();
                                }
                                Result = int.Parse(result);
                                if (Result > 0)
                                {
                                    ViewBag.Message = "Penlaty Details Save Successfully";
                                    ModelState.Clear();
                                }
                                else
                                {
                                    ViewBag.Message = "Penlaty Details Details already Available";
                                }
                                DeviceCon.Close();
                            }
                        }
                    }

                    // The manager's own site list is rebound, keeping the dropdown limited to his
                    // sites after a post.
                    ViewBag.SitedeptList = BindSiteDetailsByID(UserId);
                    return View();
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }

            }
            catch (Exception ex)
            {
                // Reads UserName again for the error record, since the failure may have come
                // before the field was set.
                UserName = Session["UserName"].ToString();
                string ErrorMessage = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                // The last frame of an exception's stack trace is the method that caught it, so
                // path, method and line point at this action rather than at the code that threw.
                // File name and line need debug symbols and are null or zero without them.
                string ErrorPath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string ErrorMethodEvent = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int ErrorLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string ErrorType = ex.GetType().Name;
                ErrorController errorController = new ErrorController();
                ErrorModel mError = new ErrorModel();
                mError.ErrorLine = ErrorLine;
                mError.ErrorMessage = ErrorMessage;
                mError.ErrorMethodEvent = ErrorMethodEvent;
                mError.ErrorPath = ErrorPath;
                mError.ErrorType = ErrorType;
                mError.ErrUserName = UserName;
                // The error is stored through a new ErrorController instance created outside the
                // MVC pipeline, so only AddError's own logic runs.
                errorController.AddError(mError);
                // Renders the add view with no model and, for a failure before the rebinding
                // steps, without the site list.
                return View();
            }

        }
        /// <summary>
        /// Cancel button target: clears posted state and returns Admin or Manager to the penalty
        /// list.
        /// </summary>
        [HttpGet]
        public ActionResult Clear()
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
            {
                ModelState.Clear();
                return RedirectToAction("ViewPenalty");
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }
        #endregion
        #region Edit Penalty
        /// <summary>
        /// Loads one penalty into the edit form. Admin can open any ID. Manager is sent back to the
        /// list unless the penalty's site is one of his, checked before any data is read. An
        /// unknown ID still renders the form with an empty Penlaty.
        /// </summary>
        public ActionResult EditPenalty(int id)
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
                    Penlaty penlaty = new Penlaty();
                    using (SqlConnection con = new SqlConnection(strconnect))
                    {
                        SqlCommand cmdd = new SqlCommand("SP_GetPenaltyDetailsBYID", con);
                        cmdd.CommandType = CommandType.StoredProcedure;
                        // SqlDataAdapter.Fill opens and closes a closed connection by itself, so
                        // the query has run before con.Open is reached.
                        SqlDataAdapter sdaa = new SqlDataAdapter(cmdd);
                        cmdd.Parameters.AddWithValue("@ID", id);
                        DataTable dtbll = new DataTable();
                        sdaa.Fill(dtbll);
                        con.Open();
                        // Only the first row is used; if the procedure returns none, the fields
                        // keep their defaults and the form shows blanks.
                        if (dtbll.Rows.Count > 0)
                        {
                            penlaty.PenaltyName = dtbll.Rows[0]["Penalty_Type"].ToString();
                            // Penlaty_ID comes from the database row, not from the id argument, so
                            // the form carries the stored ID.
                            penlaty.Penlaty_ID = Convert.ToInt32(dtbll.Rows[0]["Penalty_ID"].ToString());
                            penlaty.SiteName = dtbll.Rows[0]["SiteName"].ToString();
                            penlaty.Reason = dtbll.Rows[0]["Reason"].ToString();
                            penlaty.Description = dtbll.Rows[0]["Description"].ToString();
                            penlaty.Charges = dtbll.Rows[0]["Charges"].ToString();
                            penlaty.Status = dtbll.Rows[0]["Status"].ToString();

                        }
                        con.Close();
                        ViewBag.SitedeptList = BindSiteDetails();
                    }
                    return View(penlaty);
                }
                else if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    // Ownership is checked before any penalty data is read, and UserId has been
                    // set just above, which this check needs.
                    if (!ManagerOwnsPenalty(id)) return RedirectToAction("ViewPenalty");
                    Penlaty penlaty = new Penlaty();
                    using (SqlConnection con = new SqlConnection(strconnect))
                    {
                        SqlCommand cmdd = new SqlCommand("SP_GetPenaltyDetailsBYID", con);
                        cmdd.CommandType = CommandType.StoredProcedure;
                        SqlDataAdapter sdaa = new SqlDataAdapter(cmdd);
                        cmdd.Parameters.AddWithValue("@ID", id);
                        DataTable dtbll = new DataTable();
                        sdaa.Fill(dtbll);
                        con.Open();
                        if (dtbll.Rows.Count > 0)
                        {
                            penlaty.PenaltyName = dtbll.Rows[0]["Penalty_Type"].ToString();
                            penlaty.Penlaty_ID = Convert.ToInt32(dtbll.Rows[0]["Penalty_ID"].ToString());
                            penlaty.SiteName = dtbll.Rows[0]["SiteName"].ToString();
                            penlaty.Reason = dtbll.Rows[0]["Reason"].ToString();
                            penlaty.Description = dtbll.Rows[0]["Description"].ToString();
                            penlaty.Charges = dtbll.Rows[0]["Charges"].ToString();
                            penlaty.Status = dtbll.Rows[0]["Status"].ToString();

                        }
                        con.Close();
                        ViewBag.SitedeptList = BindSiteDetailsByID(UserId);
                    }
                    return View(penlaty);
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
        /// Saves changes to a penalty. The Admin and Manager branches run the same
        /// SP_UpdatePenaltyDetails call with id taken from the route, not the posted model. Manager
        /// must own the penalty, and any exception is logged and the form is shown again.
        /// </summary>
        [HttpPost]
        public ActionResult EditPenalty(int id, Penlaty Penalty1)
        {
            try
            {
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    if (Session["Designation"].ToString() == "Admin")
                    {
                        // The site list is bound before validation so every return below has the
                        // dropdown.
                        ViewBag.SitedeptList = BindSiteDetails();
                        if (ModelState.IsValid)
                        {
                            UserName = Session["UserName"].ToString();
                            UserId = Convert.ToInt32(Session["UserID"]);
                            SiteName = Session["SiteName"].ToString();
                            Designation = Session["Designation"].ToString();
                            using (SqlConnection con = new SqlConnection(strconnect))
                            {
                                if (Penalty1.SiteName == "Please Select Site")
                                {
                                    ViewBag.Message = "Please Select Site For Pass";
                                }
                                else
                                {
                                    SqlCommand cmd = new SqlCommand("SP_UpdatePenaltyDetails", con);
                                    cmd.Connection = con;
                                    cmd.CommandType = CommandType.StoredProcedure;
                                    // The route id decides which row is updated; @updateby,
                                    // @SSitename and @Designation come from the session user.
                                    cmd.Parameters.AddWithValue("@Penalty_ID", id);
                                    cmd.Parameters.AddWithValue("@Penalty_Type", Convert.ToString(Penalty1.PenaltyName));
                                    cmd.Parameters.AddWithValue("@SiteName", Convert.ToString(Penalty1.SiteName));
                                    cmd.Parameters.AddWithValue("@Charges", Convert.ToString(Penalty1.Charges));
                                    cmd.Parameters.AddWithValue("@Description", Convert.ToString(Penalty1.Description));
                                    cmd.Parameters.AddWithValue("@Reason", Convert.ToString(Penalty1.Reason));
                                    cmd.Parameters.AddWithValue("@updateby", Convert.ToString(UserName));
                                    cmd.Parameters.AddWithValue("@SSitename", Convert.ToString(SiteName));
                                    cmd.Parameters.AddWithValue("@Designation", Convert.ToString(Designation));
                                    con.Open();
                                    // Only a negative count counts as success and redirects to the
                                    // list; zero or any positive count stays on the form with the
                                    // failure message. ExecuteNonQuery returns -1 when the
                                    // procedure reports no row counts.
                                    if (cmd.ExecuteNonQuery() < 0)
                                    {
                                        ViewBag.Message = "Penalty Details Update Successfully";
                                        return RedirectToAction("ViewPenalty");
                                    }
                                    else
                                    {
                                        ViewBag.Message = "Penalty Details Not Update Successfully";
                                    }
                                    con.Close();
                                }
                            }
                        }
                        // Reached after validation errors, the placeholder site or a failed
                        // update; the view gets no model, so posted values come only from
                        // ModelState.
                        return View();
                    }
                    else if (Session["Designation"].ToString() == "Manager")
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // Runs before the site list is bound, so a manager posting an ID outside
                        // his sites is redirected without any update.
                        if (!ManagerOwnsPenalty(id)) return RedirectToAction("ViewPenalty");
                        ViewBag.SitedeptList = BindSiteDetailsByID(UserId);
                        if (ModelState.IsValid)
                        {
                            using (SqlConnection con = new SqlConnection(strconnect))
                            {
                                if (Penalty1.SiteName == "Please Select Site")
                                {
                                    ViewBag.Message = "Please Select Site For Pass";
                                }
                                else
                                {
                                    SqlCommand cmd = new SqlCommand("SP_UpdatePenaltyDetails", con);
                                    cmd.Connection = con;
                                    cmd.CommandType = CommandType.StoredProcedure;
                                    cmd.Parameters.AddWithValue("@Penalty_ID", id);
                                    cmd.Parameters.AddWithValue("@Penalty_Type", Convert.ToString(Penalty1.PenaltyName));
                                    cmd.Parameters.AddWithValue("@SiteName", Convert.ToString(Penalty1.SiteName));
                                    cmd.Parameters.AddWithValue("@Charges", Convert.ToString(Penalty1.Charges));
                                    cmd.Parameters.AddWithValue("@Description", Convert.ToString(Penalty1.Description));
                                    cmd.Parameters.AddWithValue("@Reason", Convert.ToString(Penalty1.Reason));
                                    cmd.Parameters.AddWithValue("@updateby", Convert.ToString(UserName));
                                    cmd.Parameters.AddWithValue("@SSitename", Convert.ToString(SiteName));
                                    cmd.Parameters.AddWithValue("@Designation", Convert.ToString(Designation));
                                    con.Open();
                                    if (cmd.ExecuteNonQuery() < 0)
                                    {
                                        ViewBag.Message = "Penalty Details Update Successfully";
                                        return RedirectToAction("ViewPenalty");
                                    }
                                    else
                                    {
                                        ViewBag.Message = "Penalty Details Not Update Successfully";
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
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }

            }
            catch (Exception ex)
            {
                UserName = Session["UserName"].ToString();
                string ErrorMessage = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string ErrorPath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string ErrorMethodEvent = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int ErrorLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string ErrorType = ex.GetType().Name;
                ErrorController errorController = new ErrorController();
                ErrorModel mError = new ErrorModel();
                mError.ErrorLine = ErrorLine;
                mError.ErrorMessage = ErrorMessage;
                mError.ErrorMethodEvent = ErrorMethodEvent;
                mError.ErrorPath = ErrorPath;
                mError.ErrorType = ErrorType;
                mError.ErrUserName = UserName;
                errorController.AddError(mError);
                // Returns the edit view without a model; the site list is present only if it was
                // bound before the failure.
                return View();
            }
        }
        //Close Edit Details
        public ActionResult ClearEdit()
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
            {
                ModelState.Clear();
                return RedirectToAction("ViewPenalty");
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }
        #endregion
        #region Delete Penlaty
        /// <summary>
        /// Deletes one penalty by route id. The form post must carry a valid anti-forgery token,
        /// and Manager may delete only penalties of his own sites.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeletePenalty(int id)
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {
                if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                {
                    // With only an int bound, ModelState is invalid when id is missing or not a
                    // number, and then nothing is deleted but the list is still shown.
                    if (ModelState.IsValid)
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // Admin skips the ownership check; for Manager it uses the UserId set on
                        // the line above.
                        if (Designation == "Manager" && !ManagerOwnsPenalty(id)) return RedirectToAction("ViewPenalty");
                        using (DeviceCon = new SqlConnection(strconnect))
                        {
                            DeviceCommand = new SqlCommand("SP_DeletePenaltyDetails", DeviceCon);
                            DeviceCommand.Connection = DeviceCon;
                            DeviceCommand.CommandType = CommandType.StoredProcedure;
                            DeviceCommand.Parameters.AddWithValue("@Penalty_ID", id);
                            DeviceCommand.Parameters.AddWithValue("@updateby", Convert.ToString(UserName));
                            DeviceCommand.Parameters.AddWithValue("@SSitename", Convert.ToString(SiteName));
                            DeviceCommand.Parameters.AddWithValue("@Designation", Convert.ToString(Designation));
                            DeviceCon.Open();
                            // The affected-row count is ignored, so an unknown ID still reaches
                            // the success message and the redirect.
                            DeviceCommand.ExecuteNonQuery();
                            DeviceCon.Close();
                            ViewBag.Message = "Penlaty Details Delete Successfully";
                            ModelState.Clear();
                        }
                    }
                    return RedirectToAction("ViewPenalty");
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
            catch (Exception ex)
            {
                UserName = Session["UserName"].ToString();
                string ErrorMessage = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string ErrorPath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string ErrorMethodEvent = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int ErrorLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string ErrorType = ex.GetType().Name;
                ErrorController errorController = new ErrorController();
                ErrorModel mError = new ErrorModel();
                mError.ErrorLine = ErrorLine;
                mError.ErrorMessage = ErrorMessage;
                mError.ErrorMethodEvent = ErrorMethodEvent;
                mError.ErrorPath = ErrorPath;
                mError.ErrorType = ErrorType;
                mError.ErrUserName = UserName;
                errorController.AddError(mError);
                // Returns a view named after this action with no model.
                return View();
            }
        }
        #endregion
        #region Bind Site Details
        /// <summary>
        /// Lists the sites returned by SP_GetSiteNameByUserID for a user, as Penlaty objects
        /// holding only Site_ID and SiteName. It serves as the Manager dropdown and as the set of
        /// sites a manager is allowed to act on.
        /// </summary>
        public List<Penlaty> BindSiteDetailsByID(int UserID)
        {
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                List<Penlaty> employee = new List<Penlaty>();
                SqlCommand cmd = new SqlCommand("SP_GetSiteNameByUserID", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@UserID ", UserID);
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                DataTable dtbl = new DataTable();
                con.Open();
                sda.Fill(dtbl);
                for (int i = 0; i < dtbl.Rows.Count; i++)
                {
                    Penlaty rw = new Penlaty();
                    rw.Site_ID = Convert.ToInt32(dtbl.Rows[i]["Site_ID"].ToString());
                    rw.SiteName = dtbl.Rows[i]["Site_Name"].ToString();
                    employee.Add(rw);
                }
                con.Close();
                return employee;
            }
        }
        #endregion

        //A manager may only open, change or delete the penalties of his own sites
        bool ManagerOwnsPenalty(int id)
        {
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                // Reads the penalty with the same procedure that EditPenalty uses, only to get its
                // SiteName.
                SqlCommand cmd = new SqlCommand("SP_GetPenaltyDetailsBYID", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@ID", id);
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                // Ownership is matched by site name, not ID, with an exact case-sensitive string
                // compare. Example: a penalty at "North Gate" passes only if the manager's list
                // holds "North Gate" spelled the same. A missing penalty gives false, so the
                // caller redirects.
                return dt.Rows.Count > 0 && BindSiteDetailsByID(UserId).Exists(s => s.SiteName == dt.Rows[0]["SiteName"].ToString());
            }
        }

        #region View Penalty Manager
        /// <summary>
        /// Runs SP_ViewPenaltyDetailsManager for one site ID and maps rows exactly as
        /// ViewALLPenalty does, including the double read of Status.
        /// </summary>
        public List<Penlaty> ViewPenaltyManager(int SiteID11)
        {
            List<Penlaty> employee1 = new List<Penlaty>();
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                SqlCommand cmd = new SqlCommand("SP_ViewPenaltyDetailsManager", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@SiteID", SiteID11);
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                DataTable dtbl = new DataTable();
                con.Open();
                sda.Fill(dtbl);
                con.Close();
                foreach (DataRow dr1 in dtbl.Rows)
                {
                    employee1.Add(new Penlaty
                    {
                        Penlaty_ID = Convert.ToInt32(dr1["Penalty_ID"]),
                        PenaltyName = Convert.ToString(dr1["Penalty_Type"]),
                        SiteName = Convert.ToString(dr1["SiteName"]),
                        Charges = Convert.ToString(dr1["Charges"]),
                        Reason = Convert.ToString(dr1["Reason"]),
                        Description = Convert.ToString(dr1["Description"]),
                        Status1 =Convert.ToBoolean(dr1["Status"]),
                        Status = Convert.ToString(dr1["Status"])

                    });
                }
                con.Close();
            }
            return employee1;
        }
        #endregion

        #region  Bind Details Search
        //Reload Partial View
        public PartialViewResult GetPenaltyDetails(int SiteID1)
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
                    List<Penlaty> managerSites = BindSiteDetailsByID(UserId);
                    ViewBag.SitedeptList1 = managerSites;
                    // Checked by Site_ID against the manager's own sites. Example: if he holds
                    // sites 3 and 7, asking for 5 yields an empty list and no penalties are
                    // queried.
                    bool isManagerSite = managerSites.Exists(s => s.Site_ID == SiteID1);
                    ViewBag.Penaltylist = isManagerSite ? ViewPenaltyManager(SiteID1) : new List<Penlaty>();
                    return PartialView("_GetPenaltyDetails");
                }
                else
                {
                    return PartialView("ViewPenalty");
                }


            }
            else
            {
                return PartialView("ViewPenalty");
            }
        }
        #endregion
        #endregion
    }
}
