/*
 * Serves the receipt-number screens: a list page and JSON endpoints that list sites and add,
 * fetch, update and delete receipt initials. Each action checks the login keys in Session, copies
 * them into the controller's fields, and then branches on Designation. Most work is limited to
 * "Admin", while the list page also gives "Manager" a filtered list. Reads run stored procedures
 * through a SqlDataAdapter into a DataTable and map each row to a ReceiptNumber. Site listing and
 * writes go to ReceiptInserstion along with the user name, site name and designation, and any
 * failure in a JSON action is passed to ErrorController.AddError before a reply is sent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ParkingSystem.Models;

namespace ParkingSystem.Controllers
{
    /// <summary>
    /// MVC's default controller factory creates a new instance for each request, so these fields
    /// only carry session values from the start of an action to the helpers it calls.
    /// </summary>
    public class ReceiptNoController : Controller
    {
        #region Connectionstring
        SqlCommand DeviceCommand;
        SqlDataReader dr;
        /// <summary>
        /// Read when the controller is constructed from the "DBConnection" entry in the config
        /// file; ToString on the settings object yields the connection string itself.
        /// </summary>
        string strconnect = System.Configuration.ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();

        SqlConnection con = new SqlConnection();

        int Result = new int();
        /// <summary>
        /// UserName, UserId, SiteID, SiteName and Designation are refilled from Session in each
        /// action branch before use; ViewReceiptNumberManager reads UserId from this field.
        /// </summary>
        int UserId;
        int SiteID = new int();
        string result;
        string UserName;
        string SiteName;
        string Designation;

        #endregion

        // GET: ReceiptNo
        public ActionResult Index()
        {

            // The test passes when any one of the five session keys is set, and the branch then
            // reads all five; when none is set the user is sent to the login page.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                UserName = Session["UserName"].ToString();
                UserId = Convert.ToInt32(Session["UserID"]);
                SiteID = Convert.ToInt32(Session["SiteID"]);
                SiteName = Session["SiteName"].ToString();
                Designation = Session["Designation"].ToString();
                // Renders the default view with no model; the fields filled above are not handed
                // to it.
                return View();
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }





        }


        /// <summary>
        /// Picks which receipt list to show from the session Designation, and is also the reply
        /// that every JSON action below falls back to when the caller is not an Admin.
        /// </summary>
        public ActionResult ViewReceiptNum()

        {
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                // Exact, case-sensitive string match, so a value such as "admin" falls through to
                // the login redirect.
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    // Clearing ModelState makes the view render from the fresh list rather than
                    // from any values posted earlier in this request.
                    ModelState.Clear();
                    return View(ViewALLReceiptNumber());

                }
                else if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    ModelState.Clear();
                    // UserId was set from Session just above, and the manager query depends on
                    // that field being current.
                    return View(ViewReceiptNumberManager(UserId));
                }
                else
                {
                    // Any designation other than Admin or Manager is treated like a missing login.
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }

        }

        /// <summary>
        /// Loads every receipt-initial row through SP_ViewReceiptIntialDetails, with no filter by
        /// user or site, and returns them as ReceiptNumber objects; an empty result gives an empty
        /// list, not null.
        /// </summary>
        public List<ReceiptNumber> ViewALLReceiptNumber()
        {
            List<ReceiptNumber> modellist = new List<ReceiptNumber>();
            using (SqlConnection new_con = new SqlConnection(strconnect))
            {
                SqlDataAdapter SDA = new SqlDataAdapter(new SqlCommand("SP_ViewReceiptIntialDetails", new_con)
                {
                    CommandType = CommandType.StoredProcedure

                });

                DataTable dt = new DataTable();

                // The connection is opened only for the Fill; the DataTable keeps the rows in
                // memory, so the mapping loop below runs after it is closed.
                new_con.Open();
                SDA.Fill(dt);
                new_con.Close();
                // Each row needs ID, ReceiptInitial, SiteName and Status columns; Convert.ToInt32
                // and Convert.ToBoolean throw if ID or Status is DBNull, while Convert.ToString
                // turns DBNull into an empty string.
                foreach (DataRow rw in dt.Rows)
                {
                    modellist.Add(new ReceiptNumber
                    {
                        ReceiptNo_ID = Convert.ToInt32(rw["ID"]),
                        ReceiptNumbers = Convert.ToString(rw["ReceiptInitial"]),
                        SiteName = Convert.ToString(rw["SiteName"]),
                        Status1 = Convert.ToBoolean(rw["Status"]),
                        Status = Convert.ToString(rw["Status"]),


                    });
                }
                new_con.Close();

            }
            return modellist;
        }

        /// <summary>
        /// Returns the site list as JSON for Admins, built by ReceiptInserstion.BindSiteDetails;
        /// any other session state gets the ViewReceiptNum result instead.
        /// </summary>
        public JsonResult BindSite()
        {
            try
            {
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    if (Session["Designation"].ToString() == "Admin")
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        ReceiptNumber receipt = new ReceiptNumber();
                        ReceiptInserstion bind = new ReceiptInserstion();
                        // ToList forces the sequence to be materialised here, so any database
                        // error surfaces inside this try block and reaches the logging in the
                        // catch.
                        List<ReceiptNumber> lstview = bind.BindSiteDetails().ToList();
                        // AllowGet is required because MVC refuses JSON replies to GET requests by
                        // default.
                        return Json(lstview, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        // Non-Admin callers receive whatever ViewReceiptNum returns (a view or a
                        // redirect), serialised as JSON.
                        return Json(ViewReceiptNum(), JsonRequestBehavior.AllowGet);
                    }
                }


                else
                {
                    return Json(ViewReceiptNum(), JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                // Builds an ErrorModel from the exception and the session user name, then records
                // it through ErrorController.AddError.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                // Passing true to StackTrace asks for file and line data, which stay null or 0
                // without debug symbols; the last frame is the one nearest this catching action.
                string filePath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string methodName = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int lineNumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string errortype = ex.GetType().Name;
                ErrorController errln = new ErrorController();
                ErrorModel err = new ErrorModel();
                err.ErrorLine = lineNumber;
                err.ErrorMessage = Message;
                err.ErrorMethodEvent = methodName;
                err.ErrorPath = filePath;
                err.ErrorType = errortype;
                err.ErrUserName = UserName;
                errln.AddError(err);
                // After logging, the reply is again the ViewReceiptNum result; this call has no
                // AllowGet argument.
                return Json(ViewReceiptNum());
            }
        }





        /// <summary>
        /// POST-only and guarded by an anti-forgery token, so the calling form or script must send
        /// the token with the ReceiptNumber fields.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult AddDetails(ReceiptNumber Receipt1)
        {
            try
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
                        if (ModelState != null)
                        {
                            ReceiptInserstion receipt = new ReceiptInserstion();
                            // Whatever ReceiptInserstion.AddDetails returns is sent back unchanged
                            // as JSON; the user, site and designation go with it, for use inside
                            // that call.
                            return Json(receipt.AddDetails(Receipt1, UserName, SiteName, Designation), JsonRequestBehavior.AllowGet);
                        }
                        else
                        {
                            return Json(ViewReceiptNum());
                        }
                    }
                    else
                    {
                        return Json(ViewReceiptNum(), JsonRequestBehavior.AllowGet);
                    }
                }
                else
                {
                    return Json(ViewReceiptNum(), JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                // Same logging sequence as in BindSite, so failures from every action share one
                // error format.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string filePath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string methodName = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int lineNumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string errortype = ex.GetType().Name;
                ErrorController errln = new ErrorController();
                ErrorModel err = new ErrorModel();
                err.ErrorLine = lineNumber;
                err.ErrorMessage = Message;
                err.ErrorMethodEvent = methodName;
                err.ErrorPath = filePath;
                err.ErrorType = errortype;
                err.ErrUserName = UserName;
                errln.AddError(err);
                return Json(ViewReceiptNum());
            }
        }



        /// <summary>
        /// Fetches one receipt-initial record for an Admin by its ID and returns it as JSON.
        /// </summary>
        public JsonResult GetDetails(int ID)
        {
            try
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
                        ReceiptNumber receive = new ReceiptNumber();
                        ReceiptInserstion bind = new ReceiptInserstion();
                        // The list from GetDetailsByID is searched again for a matching
                        // ReceiptNo_ID; when nothing matches, Find returns null and the JSON body
                        // is null.
                        ReceiptNumber lstview = bind.GetDetailsByID(ID).ToList().Find(x => x.ReceiptNo_ID.Equals(ID));
                        return Json(lstview, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        return Json(ViewReceiptNum(), JsonRequestBehavior.AllowGet);
                    }
                }
                else
                {
                    return Json(ViewReceiptNum(), JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string filePath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string methodName = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int lineNumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string errortype = ex.GetType().Name;
                ErrorController errln = new ErrorController();
                ErrorModel err = new ErrorModel();
                err.ErrorLine = lineNumber;
                err.ErrorMessage = Message;
                err.ErrorMethodEvent = methodName;
                err.ErrorPath = filePath;
                err.ErrorType = errortype;
                err.ErrUserName = UserName;
                errln.AddError(err);
                return Json(ViewReceiptNum());
            }
        }
        /// <summary>
        /// Same shape as AddDetails, with ReceiptInserstion.UpdateDetails doing the work on the
        /// posted record.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult UpdateDetails(ParkingSystem.Models.ReceiptNumber Receipt1)
        {
            try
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
                        if (ModelState != null)
                        {
                            ReceiptInserstion receive = new ReceiptInserstion();
                            // The result of UpdateDetails is serialised as is, so its type decides
                            // what the client receives.
                            return Json(receive.UpdateDetails(Receipt1, UserName, SiteName, Designation), JsonRequestBehavior.AllowGet);
                        }
                        else
                        {
                            return Json(ViewReceiptNum(), JsonRequestBehavior.AllowGet);
                        }
                    }
                    else
                    {
                        return Json(ViewReceiptNum(), JsonRequestBehavior.AllowGet);
                    }
                }
                else
                {
                    return Json(ViewReceiptNum(), JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string filePath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string methodName = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int lineNumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string errortype = ex.GetType().Name;
                ErrorController errln = new ErrorController();
                ErrorModel err = new ErrorModel();
                err.ErrorLine = lineNumber;
                err.ErrorMessage = Message;
                err.ErrorMethodEvent = methodName;
                err.ErrorPath = filePath;
                err.ErrorType = errortype;
                err.ErrUserName = UserName;
                errln.AddError(err);
                return Json(ViewReceiptNum());
            }
        }


        /// <summary>
        /// Deletes by ID for Admins only; a POST with an anti-forgery token is required, as with
        /// add and update.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult DeleteDetails(int ID)
        {
            try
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
                        ReceiptInserstion receive = new ReceiptInserstion();
                        // Only the ID and the session details are passed on, and the reply is the
                        // raw DeleteDetails result.
                        return Json(receive.DeleteDetails(ID, UserName, SiteName, Designation), JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        return Json(ViewReceiptNum(), JsonRequestBehavior.AllowGet);
                    }
                }
                else
                {
                    return Json(ViewReceiptNum(), JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                string filePath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string methodName = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int lineNumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string errortype = ex.GetType().Name;
                ErrorController errln = new ErrorController();
                ErrorModel err = new ErrorModel();
                err.ErrorLine = lineNumber;
                err.ErrorMessage = Message;
                err.ErrorMethodEvent = methodName;
                err.ErrorPath = filePath;
                err.ErrorType = errortype;
                err.ErrUserName = UserName;
                errln.AddError(err);
                return Json(ViewReceiptNum());
            }
        }

        /// <summary>
        /// Manager version of the list: runs SP_ViewReceiptIntialDetailsManager with a user id and
        /// maps the rows exactly as ViewALLReceiptNumber does.
        /// </summary>
        public List<ReceiptNumber> ViewReceiptNumberManager(int UserID)
        {
            List<ReceiptNumber> modellist = new List<ReceiptNumber>();
            using (SqlConnection new_con = new SqlConnection(strconnect))
            {
                SqlCommand cmd = new SqlCommand("SP_ViewReceiptIntialDetailsManager", new_con)
                {
                    CommandType = CommandType.StoredProcedure
                };
                // The value sent as @UserID comes from the UserId field, which ViewReceiptNum
                // fills from Session just before calling here.
                cmd.Parameters.AddWithValue("@UserID", UserId);
                SqlDataAdapter SDA = new SqlDataAdapter(cmd);

                DataTable dt = new DataTable();

                new_con.Open();
                SDA.Fill(dt);
                new_con.Close();
                // Same column names and conversions as the all-sites list, so both queries must
                // return ID, ReceiptInitial, SiteName and Status.
                foreach (DataRow rw in dt.Rows)
                {
                    modellist.Add(new ReceiptNumber
                    {
                        ReceiptNo_ID = Convert.ToInt32(rw["ID"]),
                        ReceiptNumbers = Convert.ToString(rw["ReceiptInitial"]),
                        SiteName = Convert.ToString(rw["SiteName"]),
                        Status1 = Convert.ToBoolean(rw["Status"]),
                        Status = Convert.ToString(rw["Status"]),


                    });
                }
                new_con.Close();

            }
            return modellist;
        }


    }
}
