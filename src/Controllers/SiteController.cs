/*
 * Serves the site-management pages of the parking system: admin listing with totals, add, edit and
 * delete, plus a manager listing. All data work goes through SQL Server stored procedures on the
 * DBConnection connection string. Each action first reads the user's identity from Session into
 * instance fields and redirects to UserLogin's LogIn when the session is missing or the
 * Designation is wrong. Add, edit, list and delete need Admin; the manager list needs Manager.
 * Write procedures get the current user name, session site name and designation with the form
 * data. Exceptions in the write actions and count helpers go to ErrorController.AddError, and a
 * view is returned.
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
    /// <summary>
    /// An MVC controller whose actions share per-instance fields, which each action fills from
    /// Session before it calls the database.
    /// </summary>
    public class SiteController : Controller
    {
        /// <summary>
        /// Command object shared by AddSite and DeleteSite. Each of them builds a new command here
        /// before adding parameters, so no parameters carry over from one call to the next.
        /// </summary>
        private SqlCommand DeviceCommand; 
        /// <summary>
        /// Reader used only by AddSite to read the save procedure's reply. The list builders
        /// declare their own loop variable named dr, which hides this field inside their foreach
        /// loops.
        /// </summary>
        SqlDataReader dr;
        /// <summary>
        /// Integer form of the save procedure's reply. AddSite tests it to tell a new site from one
        /// that already exists.
        /// </summary>
        int Result;
        private int UserId = 0;
        /// <summary>
        /// Copied from the session's SiteID by the GET actions and not passed to any procedure in
        /// this controller.
        /// </summary>
        private int SiteID = 0;
        /// <summary>
        /// Read once when the controller is constructed. If no connection string named DBConnection
        /// exists, the indexer yields null and ToString throws while the controller is being
        /// created.
        /// </summary>
        private string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        /// <summary>
        /// Raw text of the first column returned by SP_SaveSiteDetails. It stays null when the
        /// reader returns no rows.
        /// </summary>
        private string result;
        private string UserName;
        private string SiteName;
        private string Designation;
        /// <summary>
        /// StartDate and EndDate hold the parsed edit-form dates. EditSite's POST uses them only to
        /// compare the two values; it never sends them to the database.
        /// </summary>
        private DateTime StartDate;
        private DateTime EndDate;
      
        /// <summary>
        /// Placeholder connections. AddSite and DeleteSite replace DeviceCon, and the count helpers
        /// replace con, each inside a using statement that disposes the new connection when the
        /// block ends.
        /// </summary>
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();

        #region Defult SiteList
        /// <summary>
        /// Landing page for any signed-in user, with no role check.
        /// </summary>
        public ActionResult Index()
        {
            // The condition passes when at least one of the five session keys is non-null. The
            // body then converts all five to strings or integers.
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
        #endregion

        #region Add Site
        /// <summary>
        /// Shows the empty add-site form to Admins only. Any other designation is sent to the login
        /// page.
        /// </summary>
        public ActionResult AddSite()
        {
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                // The role test is an exact, case-sensitive string comparison with "Admin".
                if (Session["Designation"].ToString() == "Admin")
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
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }
        /// <summary>
        /// Saves a new site. It checks the role, then model validation, then whether a site type
        /// was chosen, maps the type to a flag, calls SP_SaveSiteDetails, and shows the same view
        /// with a ViewBag message.
        /// </summary>
        [HttpPost]
        public ActionResult AddSite(SiteModel Site)
        {
            // Designation is tested here, outside the try block, so that the ToString call inside
            // the try cannot meet a null Designation.
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try

            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    if (ModelState.IsValid)
                    {
                        // "Select Site Type" is the placeholder text of the unselected dropdown.
                        // When it comes back, only the prompt message is set and nothing is saved.
                        if (Site.Site_Type == "Select Site Type")
                        {
                            ViewBag.Message = "Please Select Site Type";
                        }
                        else
                        {

                            UserName = Session["UserName"].ToString();
                            UserId = Convert.ToInt32(Session["UserID"]);
                            SiteName = Session["SiteName"].ToString();
                            Designation = Session["Designation"].ToString();

                            // The using statement disposes the connection at the end of the block.
                            // The connection is therefore released even when a call inside throws
                            // and control jumps to the catch block.
                            using (DeviceCon = new SqlConnection(strconnect))

                            {

                                // Maps the type text to the bit the procedure stores: "ProRate"
                                // becomes false and "FlatRate" becomes true. Any other text leaves
                                // Site_Typebit at whatever value model binding gave it.
                                if (Site.Site_Type == "ProRate")
                                {
                                    Site.Site_Typebit = false;
                                }
                                else if (Site.Site_Type == "FlatRate")
                                {
                                    Site.Site_Typebit = true;

                                }
                                DeviceCommand = new SqlCommand("SP_SaveSiteDetails", DeviceCon);
                                DeviceCommand.Connection = DeviceCon;
                                DeviceCommand.CommandType = CommandType.StoredProcedure;
                                // Parameters are bound by name. SiteType is sent both as text and
                                // as the derived bit, and the session identity goes with the site
                                // data.
                                DeviceCommand.Parameters.AddWithValue("@SiteName", Site.Site_Name);
                                DeviceCommand.Parameters.AddWithValue("@SiteType", Site.Site_Type);
                                DeviceCommand.Parameters.AddWithValue("@SiteTypebit", Site.Site_Typebit);
                                DeviceCommand.Parameters.AddWithValue("@Contact", Site.SiteContactNumber);
                                DeviceCommand.Parameters.AddWithValue("@GSTNumber", Site.GSTNumber);
                                DeviceCommand.Parameters.AddWithValue("@Address", Site.Address);
                                DeviceCommand.Parameters.AddWithValue("@Description", Site.Description);
                                DeviceCommand.Parameters.AddWithValue("@StartDate", Site.StartDate);
                                DeviceCommand.Parameters.AddWithValue("@CreatedBy", UserName);
                                DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                                DeviceCommand.Parameters.AddWithValue("@Designation", Designation);
                                DeviceCon.Open();
                                dr = DeviceCommand.ExecuteReader();
                                // Only the first column is read, and each row overwrites result,
                                // so with several rows the last row's value wins.
                                while (dr.Read())
                                {
                                    result = dr[0].ToString();
                                }
                                // If the procedure returned no rows, result is still null here.
                                // int.Parse then throws, and control passes to the catch block,
                                // which logs the error.
                                Result = int.Parse(result);


                                // A positive reply counts as a new save. Zero or a negative number
                                // produces the "already Available" message, which treats such a
                                // reply as a duplicate site.
                                if (Result > 0)
                                {
                                    ViewBag.Message = "Site Details Save Successfully";
                                    // Clearing ModelState makes the form render empty after a
                                    // save. Without it, the HTML helpers would show the posted
                                    // values again.
                                    ModelState.Clear();
                                }
                                else
                                {
                                    ViewBag.Message = "Site Details Details already Available";
                                }

                                DeviceCon.Close();
                            }
                        }
                    }

                    // Every Admin path, whether saved, duplicate, invalid model or missing type,
                    // comes back to the same view. The ViewBag message tells them apart.
                    return View();

                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
            catch (Exception ex)
            {
                // Error logging shared by the actions. It records the exception's message, type
                // and one stack frame, tagged with the session user name, and hands them to
                // ErrorController.
                UserName = Session["UserName"].ToString();
                var erorr = ex.Message;
                // Passing true asks for file and line information. Without debug symbols,
                // GetFileName returns null and GetFileLineNumber returns 0.
                var st = new System.Diagnostics.StackTrace(ex, true);
                // Uses the last frame of the exception's trace, the one closest to the method that
                // caught the exception, not the frame where it was thrown.
                var Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                var MethodEvnt = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                var Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                var Type = ex.GetType().Name;
                // ErrorController is created directly and AddError is called as a plain method,
                // outside MVC routing.
                ErrorController obj = new ErrorController();
                ErrorModel err = new ErrorModel();
                err.ErrorLine = Line;
                err.ErrorMessage = erorr;
                err.ErrorMethodEvent = MethodEvnt;
                err.ErrorPath = Path;
                err.ErrorType = Type;
                err.ErrUserName = UserName;
                obj.AddError(err);
                // After the error is logged, the add form is shown again. Any ViewBag message set
                // before the failure is still in place.
                return View();
            }
        }
        #endregion

        #region View ALL Site Detail
        /// <summary>
        /// Admin list of all sites. The totals are placed in ViewBag and the site list is passed as
        /// the model.
        /// </summary>
        public ActionResult ViewSite()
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

                    // Clears ModelState so that values bound from this request do not override
                    // what the list view renders.
                    ModelState.Clear();

                    // GetSiteCount catches and logs its own errors, so a failed count leaves only
                    // that total empty. An exception from ViewALLSite is not caught in this
                    // action.
                    GetSiteCount();
                    return View(ViewALLSite());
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

        #region ViewAllData
        /// <summary>
        /// Builds one SiteModel per row returned by SP_ViewSiteDetails, which takes no parameters.
        /// An empty result gives an empty list.
        /// </summary>
        public List<SiteModel> ViewALLSite()
        {
            List<SiteModel> SiteList = new List<SiteModel>();
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                SqlDataAdapter sda = new SqlDataAdapter("SP_ViewSiteDetails", con);
                sda.SelectCommand.CommandType = CommandType.StoredProcedure;
                DataTable dt = new DataTable();
                con.Open();
                // The data is filled into a DataTable and the connection is closed before mapping,
                // so the loop below works on memory only.
                sda.Fill(dt);
                con.Close();
                foreach (DataRow dr in dt.Rows)
                {
                    // Status is read twice from the same column: as a bool in Status1 and as its
                    // text in Status. Dates stay as text. Convert.ToString turns a database null
                    // into an empty string, but Convert.ToInt32 and Convert.ToBoolean throw on
                    // one.
                    SiteList.Add(new SiteModel
                    {
                        Site_ID = Convert.ToInt32(dr["Site_ID"]),
                        Site_Name = Convert.ToString(dr["Site_Name"]),
                        Site_Type = Convert.ToString(dr["SiteType"]),
                        SiteContactNumber = Convert.ToString(dr["Contact_No"]),
                        GSTNumber = Convert.ToString(dr["GSTNumber"]),
                        Address = Convert.ToString(dr["Address"]),
                        Description = Convert.ToString(dr["Description"]),
                        StartDate = Convert.ToString(dr["Start_Date"]),
                        EndDate = Convert.ToString(dr["End_Date"]),
                        Status1 = Convert.ToBoolean(dr["Status"]),
                        Status = Convert.ToString(dr["Status"]),


                    });
                }
                return SiteList;
            }
        }
        #endregion

        #region Site Count

        /// <summary>
        /// Places three admin totals in ViewBag: Total, TotalActive and TotalInActive. Each comes
        /// from the TotalCount column of the first row of its own procedure.
        /// </summary>
        public void GetSiteCount()
        {
            try
            {
                using (con = new SqlConnection(strconnect))
                {
                    SqlDataAdapter sda1 = new SqlDataAdapter("SP_GetTotalSiteCount", con);
                    sda1.SelectCommand.CommandType = CommandType.StoredProcedure;
                    DataTable dt1 = new DataTable();
                    con.Open();
                    sda1.Fill(dt1);
                    // When a procedure returns no rows, its ViewBag entry is never set and the
                    // view sees null for it.
                    if (dt1.Rows.Count > 0)
                    {
                        ViewBag.Total = dt1.Rows[0]["TotalCount"].ToString();
                    }
                    // The connection is closed and reopened between procedures; the same
                    // connection object serves all three calls.
                    con.Close();

                    SqlDataAdapter sda = new SqlDataAdapter("SP_GetActiveSiteCount", con);
                    sda.SelectCommand.CommandType = CommandType.StoredProcedure;
                    DataTable dt = new DataTable();
                    con.Open();
                    sda.Fill(dt);
                    if (dt.Rows.Count > 0)
                    {
                        ViewBag.TotalActive = dt.Rows[0]["TotalCount"].ToString();

                    }
                    con.Close();

                    SqlDataAdapter sda2 = new SqlDataAdapter("SP_GetInActiveSiteCount", con);
                    sda2.SelectCommand.CommandType = CommandType.StoredProcedure;
                    DataTable dt2 = new DataTable();
                    // SqlDataAdapter.Fill opens a closed connection itself and closes it again
                    // afterward, so this call works before the Open below.
                    sda2.Fill(dt2);
                    con.Open();
                    if (dt2.Rows.Count > 0)
                    {
                        ViewBag.TotalInActive = dt2.Rows[0]["TotalCount"].ToString();

                    }
                    con.Close();



                }



            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so ViewSite still renders, with any
                // totals not yet set left empty.
                UserName = Session["UserName"].ToString();
                var erorr = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                var Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                var MethodEvnt = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                var Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                var Type = ex.GetType().Name;
                ErrorController obj = new ErrorController();
                ErrorModel err = new ErrorModel();
                err.ErrorLine = Line;
                err.ErrorMessage = erorr;
                err.ErrorMethodEvent = MethodEvnt;
                err.ErrorPath = Path;
                err.ErrorType = Type;
                err.ErrUserName = UserName;
                obj.AddError(err);

            }
        }
        #endregion
        #endregion
        #region Update Site Details
        /// <summary>
        /// Loads one site by id into the edit form, for Admins only. When no row matches, an empty
        /// SiteModel is shown.
        /// </summary>
        public ActionResult EditSite(int id)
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
                    {
                        SiteModel obj = new SiteModel();
                        using (SqlConnection con = new SqlConnection(strconnect))
                        {
                            SqlCommand com = new SqlCommand("SP_GetSiteDetailsByID", con);
                            com.CommandType = CommandType.StoredProcedure;
                            // The adapter wraps the command object itself, so the @SiteID
                            // parameter added on the next line still reaches the procedure.
                            SqlDataAdapter sda = new SqlDataAdapter(com);
                            com.Parameters.AddWithValue("@SiteID", id);
                            DataTable dt = new DataTable();
                            // Fill opens and closes the connection on its own, so the row is
                            // already loaded before the Open call that follows.
                            sda.Fill(dt);
                            con.Open();
                            if (dt.Rows.Count > 0)
                            {
                                obj.Site_Name = dt.Rows[0]["Site_Name"].ToString();
                                obj.Site_Type = dt.Rows[0]["SiteType"].ToString();
                                // Convert.ToBoolean on a string accepts only "True" or "False", in
                                // any letter case. Other text throws FormatException, and this
                                // action does not catch it.
                                obj.Site_Typebit = Convert.ToBoolean(dt.Rows[0]["SiteTypebit"].ToString());
                                obj.SiteContactNumber = dt.Rows[0]["Contact_No"].ToString();
                                obj.GSTNumber = dt.Rows[0]["GSTNumber"].ToString();
                                obj.Address = dt.Rows[0]["Address"].ToString();
                                obj.Description = dt.Rows[0]["Description"].ToString();
                                obj.StartDate = dt.Rows[0]["Start_Date"].ToString();
                                obj.EndDate = dt.Rows[0]["End_Date"].ToString();
                                obj.Status = dt.Rows[0]["Status"].ToString();
                            }
                            con.Close();
                            return View(obj);

                        }

                    }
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
        /// Saves edits to site id. It rejects the placeholder type. When an end date is given, it
        /// requires that date to fall after the start date before updating. When no end date is
        /// given, it updates without any date check.
        /// </summary>
        [HttpPost]
        public ActionResult EditSite(int id, SiteModel Site1)
        {
            // Designation is tested before the try block, so the role comparison inside the block
            // cannot meet a null Designation.
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try

            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    if (ModelState.IsValid)
                    {
                        if (Site1.Site_Type == "Select Site Type")
                        {
                            ViewBag.Message = "Please Select Site Type";
                        }
                        else if (Site1.EndDate != null)
                        {
                           

                            string First = Site1.StartDate;
                            string Second = Site1.EndDate;
                            // Both dates must match MM/dd/yyyy exactly. A one-digit month such as
                            // 3 fails the MM pattern, and ParseExact throws FormatException, which
                            // the catch block logs.
                            StartDate = Convert.ToDateTime(DateTime.ParseExact(First, "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture));
                            EndDate = Convert.ToDateTime(DateTime.ParseExact(Second, "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture));

                            // The comparison uses >=, so a start and end on the same day are also
                            // rejected with the message.
                            if (StartDate >= EndDate)
                            {
                                ViewBag.Message = "Invalid Date!!!End date should be greater than Start date";
                            }
                            else
                            {
                                UserName = Session["UserName"].ToString();
                                UserId = Convert.ToInt32(Session["UserID"]);
                                SiteName = Session["SiteName"].ToString();
                                Designation = Session["Designation"].ToString();

                                // Same type-to-bit mapping as AddSite: "ProRate" becomes false and
                                // "FlatRate" becomes true. Other text keeps the bound value.
                                if (Site1.Site_Type == "ProRate")
                                {
                                    Site1.Site_Typebit = false;
                                }
                                else if (Site1.Site_Type == "FlatRate")
                                {
                                    Site1.Site_Typebit = true;

                                }
                                using (SqlConnection con = new SqlConnection(strconnect))
                                {
                                    SqlCommand com = new SqlCommand("SP_UpdateSiteDetails", con);
                                    com.Connection = con;
                                    com.CommandType = CommandType.StoredProcedure;
                                    com.Parameters.AddWithValue("@Site_ID", id);
                                    com.Parameters.AddWithValue("@SiteName", Site1.Site_Name);
                                    com.Parameters.AddWithValue("@SiteType", Site1.Site_Type);
                                    com.Parameters.AddWithValue("@SiteTypebit", Site1.Site_Typebit);
                                    com.Parameters.AddWithValue("@Contact", Site1.SiteContactNumber);
                                    com.Parameters.AddWithValue("@GSTNumber", Site1.GSTNumber);
                                    com.Parameters.AddWithValue("@Address", Site1.Address);
                                    com.Parameters.AddWithValue("@Description", Site1.Description);
                                    // The dates are sent as the posted strings, not as the parsed
                                    // DateTime fields, so the procedure does its own conversion.
                                    com.Parameters.AddWithValue("@StartDate", Site1.StartDate);
                                    com.Parameters.AddWithValue("@EndDate", Site1.EndDate);
                                    com.Parameters.AddWithValue("@status", Site1.Status);
                                    com.Parameters.AddWithValue("@updateby", UserName);
                                    com.Parameters.AddWithValue("@SSitename", SiteName);
                                    com.Parameters.AddWithValue("@Designation", Designation);
                                    con.Open();

                                    // SqlCommand.ExecuteNonQuery returns -1 when the procedure
                                    // reports no affected-row count. This code treats a negative
                                    // result as success and zero or any positive count as failure.
                                    if (com.ExecuteNonQuery() < 0)
                                    {
                                        ViewBag.Message = "Site Details Update Successfully";
                                        // On success, the browser is redirected to the site list.
                                        return RedirectToAction("ViewSite");
                                    }
                                    else
                                    {
                                        // On failure, the method falls through to return the edit
                                        // view with this message.
                                        ViewBag.Message = "Site Details Not Update Successfully";
                                    }

                                    con.Close();



                                }


                            }
                        }
                        else
                        {

                            // Path taken when EndDate is null. It runs the same update with no
                            // date comparison. The parameters are added in a different order, but
                            // SqlClient binds stored-procedure parameters by name, so the order
                            // has no effect.
                            UserName = Session["UserName"].ToString();
                            UserId = Convert.ToInt32(Session["UserID"]);
                            SiteName = Session["SiteName"].ToString();
                            Designation = Session["Designation"].ToString();
                            if (Site1.Site_Type == "ProRate")
                            {
                                Site1.Site_Typebit = false;
                            }
                            else if (Site1.Site_Type == "FlatRate")
                            {
                                Site1.Site_Typebit = true;

                            }
                            using (SqlConnection con = new SqlConnection(strconnect))
                            {
                                SqlCommand com = new SqlCommand("SP_UpdateSiteDetails", con);
                                com.Connection = con;
                                com.CommandType = CommandType.StoredProcedure;
                                com.Parameters.AddWithValue("@Site_ID", id);
                                com.Parameters.AddWithValue("@SiteName", Site1.Site_Name);
                                com.Parameters.AddWithValue("@Contact", Site1.SiteContactNumber);
                                com.Parameters.AddWithValue("@GSTNumber", Site1.GSTNumber);
                                com.Parameters.AddWithValue("@SiteType", Site1.Site_Type);
                                com.Parameters.AddWithValue("@SiteTypebit", Site1.Site_Typebit);
                                com.Parameters.AddWithValue("@Address", Site1.Address);
                                com.Parameters.AddWithValue("@Description", Site1.Description);
                                com.Parameters.AddWithValue("@StartDate", Site1.StartDate);
                                com.Parameters.AddWithValue("@EndDate", Site1.EndDate);
                                com.Parameters.AddWithValue("@status", Site1.Status);
                                com.Parameters.AddWithValue("@updateby", UserName);
                                com.Parameters.AddWithValue("@SSitename", SiteName);
                                com.Parameters.AddWithValue("@Designation", Designation);
                                con.Open();

                                // Uses the same negative-count convention as the branch above: a
                                // negative result redirects to the list.
                                if (com.ExecuteNonQuery() < 0)
                                {
                                    ViewBag.Message = "Site Details Update Successfully";
                                    return RedirectToAction("ViewSite");
                                }
                                else
                                {

                                    ViewBag.Message = "Site Details Not Update Successfully";
                                }

                                con.Close();



                            }
                        }
                    }



                    // Returns the edit view without a model object. The fields are refilled from
                    // the posted values still held in ModelState.
                    return View();

                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
            catch (Exception ex)
            {
                // Logs the exception the same way as AddSite. A failed date parse or database call
                // ends up here and shows the edit view again.
                UserName = Session["UserName"].ToString();
                var erorr = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                var Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                var MethodEvnt = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                var Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                var Type = ex.GetType().Name;
                ErrorController obj = new ErrorController();
                ErrorModel err = new ErrorModel();
                err.ErrorLine = Line;
                err.ErrorMessage = erorr;
                err.ErrorMethodEvent = MethodEvnt;
                err.ErrorPath = Path;
                err.ErrorType = Type;
                err.ErrUserName = UserName;
                obj.AddError(err);
                return View();
            }
        }

        #endregion

        #region Clear Function
        /// <summary>
        /// Resets the add form by dropping posted values and sending the browser back to the empty
        /// AddSite page.
        /// </summary>
        [HttpGet]
        public ActionResult Clear()
        {
            ModelState.Clear();
            return RedirectToAction("AddSite");
        }
        /// <summary>
        /// Leaves the edit form by dropping posted values and going to the site list.
        /// </summary>
        public ActionResult ClearEdit()
        {
            ModelState.Clear();
            return RedirectToAction("ViewSite");
        }

        #endregion

        #region Delete Site
        /// <summary>
        /// Deletes a site through SP_DeleteSiteDetails. It accepts POST only and requires a valid
        /// anti-forgery token from the posting form.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteSite(int id)
        {
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)

            {
                try

                {
                    if (Session["Designation"].ToString() == "Admin")
                    {
                        // Only the id is bound, so model validation here concerns only that value.
                        if (ModelState.IsValid)
                        {
                            UserName = Session["UserName"].ToString();
                            UserId = Convert.ToInt32(Session["UserID"]);
                            SiteName = Session["SiteName"].ToString();
                            Designation = Session["Designation"].ToString();

                            using (DeviceCon = new SqlConnection(strconnect))
                            {
                                
                                DeviceCommand = new SqlCommand("SP_DeleteSiteDetails", DeviceCon);
                                DeviceCommand.Connection = DeviceCon;
                                DeviceCommand.CommandType = CommandType.StoredProcedure;
                                DeviceCommand.Parameters.AddWithValue("@Site_ID", id);
                                DeviceCommand.Parameters.AddWithValue("@updateby", UserName);
                                DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                                DeviceCommand.Parameters.AddWithValue("@Designation", Designation);
                                DeviceCon.Open();
                                // Success uses the same convention as the update: a negative
                                // ExecuteNonQuery result.
                                if (DeviceCommand.ExecuteNonQuery() < 0)
                                {
                                    ViewBag.Message = "Site Details Delete Successfully";
                                }
                                else
                                {
                                    ViewBag.Message = "Site Details  NOT Delete Successfully";
                                }

                                DeviceCon.Close();
                                ModelState.Clear();
                            }

                        }
                        // Every Admin path that does not throw ends at the site list, whether or
                        // not the delete succeeded.
                        return RedirectToAction("ViewSite");
                    }
                    else
                    {
                        return RedirectToAction("LogIn", "UserLogin");
                    }
                }
                catch (Exception ex)
                {
                    UserName = Session["UserName"].ToString();
                    var erorr = ex.Message;
                    var st = new System.Diagnostics.StackTrace(ex, true);
                    var Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                    var MethodEvnt = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                    var Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                    var Type = ex.GetType().Name;
                    ErrorController obj = new ErrorController();
                    ErrorModel err = new ErrorModel();
                    err.ErrorLine = Line;
                    err.ErrorMessage = erorr;
                    err.ErrorMethodEvent = MethodEvnt;
                    err.ErrorPath = Path;
                    err.ErrorType = Type;
                    err.ErrUserName = UserName;
                    obj.AddError(err);
                    // An exception is logged and a view named after this action is returned in
                    // place of a redirect.
                    return View();
                }
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }

        #endregion
        #region Manager Site Details
        /// <summary>
        /// Manager version of the site list. It requires Designation "Manager" and limits both the
        /// totals and the list to the session's UserID.
        /// </summary>
        public ActionResult ViewSiteManger()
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

                    ModelState.Clear();

                    // Totals go into ViewBag first; then the list for the same UserID becomes the
                    // model.
                    GetSiteCountMangeer(UserId);
                    return View(ViewManagerSite(UserId));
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

        #region ViewAllData
        public List<SiteModel> ViewManagerSite(int UserID)
        {
            List<SiteModel> SiteList = new List<SiteModel>();
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                SqlCommand cmd = new SqlCommand("SP_ViewSiteByManager", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@UserID", UserID);
                SqlDataAdapter sda = new SqlDataAdapter(cmd);

                DataTable dt = new DataTable();
                con.Open();
                sda.Fill(dt);
                con.Close();
                foreach (DataRow dr in dt.Rows)
                {
                    SiteList.Add(new SiteModel
                    {
                        Site_ID = Convert.ToInt32(dr["Site_ID"]),
                        Site_Name = Convert.ToString(dr["Site_Name"]),
                        Site_Type = Convert.ToString(dr["SiteType"]),
                        SiteContactNumber = Convert.ToString(dr["Contact_No"]),
                        GSTNumber = Convert.ToString(dr["GSTNumber"]),
                        Address = Convert.ToString(dr["Address"]),
                        Description = Convert.ToString(dr["Description"]),
                        StartDate = Convert.ToString(dr["Start_Date"]),
                        EndDate = Convert.ToString(dr["End_Date"]),
                        Status1 = Convert.ToBoolean(dr["Status"]),
                        Status = Convert.ToString(dr["Status"]),


                    });
                }
                return SiteList;
            }
        }
        #endregion

        #region Site Count

        public void GetSiteCountMangeer(int Userid)
        {
            try
            {
                using (con = new SqlConnection(strconnect))
                {
                    SqlCommand cmd1 = new SqlCommand("SP_GetTotalSiteCountManager", con);
                    cmd1.CommandType = CommandType.StoredProcedure;
                    cmd1.Parameters.AddWithValue("@UserID", Userid);
                    SqlDataAdapter sda1 = new SqlDataAdapter(cmd1);
                    DataTable dt1 = new DataTable();
                    con.Open();
                    sda1.Fill(dt1);
                    // Only the first row's TotalCount is used. An empty result leaves the key
                    // unset.
                    if (dt1.Rows.Count > 0)
                    {
                        ViewBag.Total = dt1.Rows[0]["TotalCount"].ToString();
                    }
                    con.Close();

                    SqlCommand cmd = new SqlCommand("SP_GetActiveSiteCountManager", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserID", Userid);
                    SqlDataAdapter sda = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    con.Open();
                    sda.Fill(dt);
                    if (dt.Rows.Count > 0)
                    {
                        ViewBag.TotalActive = dt.Rows[0]["TotalCount"].ToString();

                    }
                    con.Close();

                    SqlCommand cmd2 = new SqlCommand("SP_GetInActiveSiteCountManager", con);
                    cmd2.CommandType = CommandType.StoredProcedure;
                    cmd2.Parameters.AddWithValue("@UserID", Userid);
                    SqlDataAdapter sda2 = new SqlDataAdapter(cmd2);
                    DataTable dt2 = new DataTable();
                    // Fill opens and closes the closed connection itself. The reading is finished
                    // before the Open below.
                    sda2.Fill(dt2);
                    con.Open();
                    if (dt2.Rows.Count > 0)
                    {
                        ViewBag.TotalInActive = dt2.Rows[0]["TotalCount"].ToString();

                    }
                    con.Close();



                }



            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so ViewSiteManger still renders its list when a
                // count fails.
                UserName = Session["UserName"].ToString();
                var erorr = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                var Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                var MethodEvnt = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                var Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                var Type = ex.GetType().Name;
                ErrorController obj = new ErrorController();
                ErrorModel err = new ErrorModel();
                err.ErrorLine = Line;
                err.ErrorMessage = erorr;
                err.ErrorMethodEvent = MethodEvnt;
                err.ErrorPath = Path;
                err.ErrorType = Type;
                err.ErrUserName = UserName;
                obj.AddError(err);

            }
        }
        #endregion
        #endregion

    }
}
