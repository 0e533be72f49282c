/*
 * Deletes employees and shows or returns site-allocation data for a parking system, with role
 * checks taken from the session. Each action checks the session, copies user name, id, site and
 * designation into controller fields, then branches on designation. Admin sees every allocation
 * and site, while Manager and Supervisor get data keyed by their own site, user id or user name.
 * Data is read and written through stored procedures over ADO.NET, and each call opens its own
 * connection from strconnect. Exceptions caught in the actions are passed to
 * ErrorController.AddError with the type, message and trace position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Web.UI.WebControls;

using ParkingSystem.ApiData;
using ParkingSystem.Models;


namespace ParkingSystem.Controllers
{
    public partial class EmployeeController : Controller
    {
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteEmployee(int id)
        {
            // The guard uses OR, so it passes when any one of the five session keys is set; the
            // ToString calls below assume Designation, UserName and SiteName are present as well.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                try
                {
                    // Only the Admin designation reaches the delete; any other designation in a
                    // live session is redirected to the login page.
                    if (Session["Designation"].ToString() == "Admin")
                    {
                        if (ModelState.IsValid)

                        {
                            // The session values are copied into shared controller fields because
                            // the stored procedure is given who made the change, their site name
                            // and their designation, along with the target id.
                            UserName = Session["UserName"].ToString();
                            UserId = Convert.ToInt32(Session["UserID"]);
                            SiteName = Session["SiteName"].ToString();
                            Designation = Session["Designation"].ToString();

                            using (DeviceCon = new SqlConnection(strconnect))
                            {
                                DeviceCommand = new SqlCommand("SP_DeleteEmpDetails", DeviceCon);
                                DeviceCommand.Connection = DeviceCon;
                                DeviceCommand.CommandType = CommandType.StoredProcedure;
                                DeviceCommand.Parameters.AddWithValue("@User_ID", id);
                                DeviceCommand.Parameters.AddWithValue("@updateby", UserName);
                                DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                                DeviceCommand.Parameters.AddWithValue("@Designation", Designation);
                                DeviceCon.Open();
                                // ExecuteNonQuery returns -1 when the procedure reports no
                                // affected-row count, and a negative result picks the success
                                // text; a count of zero or more picks the "NOT" text.
                                if (DeviceCommand.ExecuteNonQuery() < 0)
                                {
                                    ViewBag.Message = "User Details Delete Successfully";
                                }

                                else
                                {
                                    ViewBag.Message = "User Details  NOT Delete Successfully";
                                }
                                DeviceCon.Close();

                                ModelState.Clear();
                            }
                        }
                        // Reached whether or not ModelState was valid, so an invalid model skips
                        // the database call but still ends on the employee list.
                        return RedirectToAction("ViewEmployee");
                    }
                    return RedirectToAction("LogIn", "UserLogin");

                }
                catch (Exception e)
                {
                    // Re-reads the user name here because the exception may have been thrown
                    // before the field was set.
                    UserName = Session["UserName"].ToString();
                    var errmsg = e.Message;
                    var trace = new StackTrace(e, true);
                    // FrameCount - 1 selects the last frame of the exception's trace, the
                    // outermost one, which is this method. File name and line number are only
                    // filled when symbol files are available, otherwise null and 0.
                    var fileName = trace.GetFrame(trace.FrameCount - 1).GetFileName();
                    var method = trace.GetFrame(trace.FrameCount - 1).GetMethod().ToString();
                    var line = trace.GetFrame(trace.FrameCount - 1).GetFileLineNumber();
                    var errortype = e.GetType().Name;
                    ErrorController Error = new ErrorController();
                    var DeviceError = new ErrorModel();
                    DeviceError.ErrorLine = line;
                    DeviceError.ErrorMessage = errmsg;
                    DeviceError.ErrorMethodEvent = method;
                    DeviceError.ErrorPath = fileName;
                    DeviceError.ErrorType = errortype;
                    DeviceError.ErrUserName = UserName;
                    Error.AddError(DeviceError);
                    // After logging, the default view is rendered with no model.
                    return View();

                }
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");

            }
        }

        /// <summary>
        /// Builds the allocation page. Admin gets the total employee count, all sites for the
        /// dropdown and all allocations. Manager and Supervisor take identical steps, scoped to
        /// their session SiteID, UserId and UserName. Any other designation goes to login.
        /// </summary>
        public ActionResult UserAllocationSite()
        {
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();
                    // Clearing ModelState keeps stale posted values from overriding the freshly
                    // loaded model when the view renders.
                    ModelState.Clear();
                    GetEmployeeCount();
                    ViewBag.SitedeptList = BindSiteDetails();
                    return View(ViewALLUserAllocation());
                }
                else if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();
                    ModelState.Clear();
                    // The count is limited to the session's SiteID, unlike the Admin branch which
                    // counts every employee.
                    GetEmployeeCountBySITEID(SiteID);

                    // The dropdown sites are looked up by the user's id, not by SiteID, while the
                    // list below is filtered by user name.
                    ViewBag.SitedeptList = BindSiteDetailsByID(UserId);
                    return View(ViewUserAllocationSite(UserName));

                }
                else if (Session["Designation"].ToString() == "Supervisor")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();
                    ModelState.Clear();
                    GetEmployeeCountBySITEID(SiteID);

                    ViewBag.SitedeptList = BindSiteDetailsByID(UserId);
                    return View(ViewUserAllocationSite(UserName));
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
        /// Loads every row returned by SP_ViewAssignEmployee into EmployeeModel objects. If no rows
        /// come back, the list is empty.
        /// </summary>
        public List<EmployeeModel> ViewALLUserAllocation()
        {
            List<EmployeeModel> device = new List<EmployeeModel>();
            using (SqlConnection Con = new SqlConnection(strconnect))
            {

                SqlDataAdapter dataAdapter = new SqlDataAdapter(new SqlCommand("SP_ViewAssignEmployee", Con) { CommandType = CommandType.StoredProcedure });
                DataTable dataTable = new DataTable();

                Con.Open();
                dataAdapter.Fill(dataTable);
                Con.Close();

                foreach (DataRow dr in dataTable.Rows)
                {
                    // The Status column is mapped twice: as a bool into Status1, and as text into
                    // Status, where a bit value becomes "True" or "False". Convert.ToString turns
                    // a DBNull into an empty string, but Convert.ToInt32 and Convert.ToBoolean
                    // throw on DBNull.
                    device.Add(new EmployeeModel
                    {
                        User_ID = Convert.ToInt32(dr["User_ID"]),
                        User_Name = Convert.ToString(dr["User_Name"]),
                        Mobile_No = Convert.ToString(dr["Mobil_No"]),
                        Email_Id = Convert.ToString(dr["Email_ID"]),
                        Designation = Convert.ToString(dr["User_Type"]),
                        EmpSiteID = Convert.ToString(dr["Site_ID"]),

                        EmpSiteName = Convert.ToString(dr["Site_Name"]),
                        Status1 = Convert.ToBoolean(dr["Status"]),
                        Status = Convert.ToString(dr["Status"])

                    });
                }
            }
            return device;


        }


        /// <summary>
        /// Returns id and name pairs for every site as strings for a dropdown. DataRow ToString
        /// turns a null column into an empty string.
        /// </summary>
        public List<EmployeeModel> BindSiteDetails()
        {

            using (SqlConnection con = new SqlConnection(strconnect))
            {
                List<EmployeeModel> ShiftDropDownList = new List<EmployeeModel>();


                SqlDataAdapter sqlDa = new SqlDataAdapter(new SqlCommand("SP_GetSiteNameID", con) { CommandType = CommandType.StoredProcedure });
                DataTable dtbl = new DataTable();
                con.Open();

                sqlDa.Fill(dtbl);
                for (int i = 0; i < dtbl.Rows.Count; i++)
                {
                    EmployeeModel statecd = new EmployeeModel();
                    statecd.EmpSiteID = dtbl.Rows[i]["Site_ID"].ToString();
                    statecd.EmpSiteName = dtbl.Rows[i]["Site_Name"].ToString();
                    ShiftDropDownList.Add(statecd);
                }
                con.Close();
                return ShiftDropDownList;
            }
        }

        #region random number
        /// <summary>
        /// Builds a string of size upper-case letters from the shared random field. A size of 0
        /// returns an empty string.
        /// </summary>
        private string RandomString(int size)
        {
            StringBuilder alphabet = new StringBuilder();

            for (int i = 0; i < size; i++)
            {
                // NextDouble is in [0,1), so 26 * r + 65 floors to a code from 65 to 90, which is
                // 'A' to 'Z'. For example, r = 0.5 gives 78.0, which is 'N'.
                char tmp = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                alphabet.Append(tmp);
            }
            return alphabet.ToString();
        }
        #endregion
        /// <summary>
        /// Returns one employee's allocation as JSON for GET requests. The Admin, Manager and
        /// Supervisor branches run the same lookup with no role-specific filtering. Other or absent
        /// designations fall back to the UserAllocationSite result, wrapped in Json.
        /// </summary>
        public JsonResult GetbyID(int ID)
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
                        Designation1 = Session["Designation"].ToString();
                        // The site list is placed in ViewBag, but only the Json result below is
                        // sent back.
                        ViewBag.SitedeptList = BindSiteDetails();
                        var device = new AllocationSite();
                        var device1 = new SiteAllocationDeAllocation();
                        // EmployeeByID returns a list, and Find picks the first entry whose
                        // User_ID equals ID. If there is none, use is null and the JSON body is
                        // null.
                        var device2 = device1.EmployeeByID(ID);
                        AllocationSite use = device2.Find(x => x.User_ID.Equals(ID));

                        return Json(use, JsonRequestBehavior.AllowGet);

                    }
                    else if (Session["Designation"].ToString() == "Manager")
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation1 = Session["Designation"].ToString();

                        ViewBag.SitedeptList = BindSiteDetails();
                        var device = new AllocationSite();
                        var device1 = new SiteAllocationDeAllocation();
                        var device2 = device1.EmployeeByID(ID);
                        AllocationSite use = device2.Find(x => x.User_ID.Equals(ID));

                        return Json(use, JsonRequestBehavior.AllowGet);
                    }
                    else if (Session["Designation"].ToString() == "Supervisor")
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation1 = Session["Designation"].ToString(); ViewBag.SitedeptList = BindSiteDetails();
                        var device = new AllocationSite();
                        var device1 = new SiteAllocationDeAllocation();
                        var device2 = device1.EmployeeByID(ID);
                        AllocationSite use = device2.Find(x => x.User_ID.Equals(ID));

                        return Json(use, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        return Json(UserAllocationSite(), JsonRequestBehavior.AllowGet);
                    }
                }
                else
                {
                    return Json(UserAllocationSite(), JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception e)
            {
                // This catch reads Session["UserName"] again, so logging itself depends on that
                // key being set.
                UserName = Session["UserName"].ToString();
                var errmsg = e.Message;
                var trace = new StackTrace(e, true);
                var fileName = trace.GetFrame(trace.FrameCount - 1).GetFileName();
                var method = trace.GetFrame(trace.FrameCount - 1).GetMethod().ToString();
                var line = trace.GetFrame(trace.FrameCount - 1).GetFileLineNumber();
                var errortype = e.GetType().Name;
                ErrorController Error = new ErrorController();
                var DeviceError = new ErrorModel();
                DeviceError.ErrorLine = line;
                DeviceError.ErrorMessage = errmsg;
                DeviceError.ErrorMethodEvent = method;
                DeviceError.ErrorPath = fileName;
                DeviceError.ErrorType = errortype;
                DeviceError.ErrUserName = UserName;
                Error.AddError(DeviceError);
                // Unlike the other returns, this Json call omits JsonRequestBehavior.AllowGet.
                return Json(UserAllocationSite());

            }
        }
        /// <summary>
        /// Returns 1 when the employee may be assigned to the site, 0 when an active assignment
        /// already exists, and 4 when the lookup fails.
        /// </summary>
        protected int CheckAlreadyAssigned(int empid, int siteid)
        {
            try
            {
                using (SqlConnection Con = new SqlConnection(strconnect))
                {
                    SqlCommand cmd = new SqlCommand("SP_CheckAlreadyAssignSite", Con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@User_ID", empid);
                    cmd.Parameters.AddWithValue("@Site_ID", siteid);
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    // Fill opens and closes the connection itself, which is why there is no
                    // explicit Open here.
                    da.Fill(dt);
                    // Only the first row is checked. No row, or a Status whose text is "False" (a
                    // false bit column), counts as free. Any other Status text, including an empty
                    // string from NULL, counts as assigned.
                    if (dt.Rows.Count == 0)
                        return 1;
                    else if (dt.Rows[0]["Status"].ToString() == "False")
                        return 1;
                    else
                        return 0;
                }




            }
            catch (Exception et)
            {
                UserName = Session["UserName"].ToString();
                var errmsg = et.Message;
                var trace = new StackTrace(et, true);
                var fileName = trace.GetFrame(trace.FrameCount - 1).GetFileName();
                var method = trace.GetFrame(trace.FrameCount - 1).GetMethod().ToString();
                var line = trace.GetFrame(trace.FrameCount - 1).GetFileLineNumber();
                var errortype = et.GetType().Name;
                ErrorController Error = new ErrorController();
                var DeviceError = new ErrorModel();
                DeviceError.ErrorLine = line;
                DeviceError.ErrorMessage = errmsg;
                DeviceError.ErrorMethodEvent = method;
                DeviceError.ErrorPath = fileName;
                DeviceError.ErrorType = errortype;
                DeviceError.ErrUserName = UserName;
                Error.AddError(DeviceError);
                // The value 4 lets callers tell a failed check apart from the 0 and 1 answers; the
                // error has already been logged.
                return 4;


            }
        }
        /// <summary>
        /// Loads mail settings from the first row of SP_GetEmailCreadential into the shared fields
        /// DevEmail, DevPassword, DevHost and DevPort. The port is kept as a string.
        /// </summary>
        public void GETCredentials()
        {

            using (SqlConnection Con = new SqlConnection(strconnect))
            {
                SqlDataAdapter dataAdapter = new SqlDataAdapter(new SqlCommand("SP_GetEmailCreadential", Con) { CommandType = CommandType.StoredProcedure });
                DataTable dataTable = new DataTable();

                Con.Open();
                dataAdapter.Fill(dataTable);

                // When the procedure returns no rows, the four fields keep whatever values they
                // held before the call.
                if (dataTable.Rows.Count > 0)
                {

                    DevEmail = dataTable.Rows[0]["UserEmail_ID"].ToString();
                    DevPassword = dataTable.Rows[0]["Password"].ToString();
                    DevHost = dataTable.Rows[0]["Host"].ToString();
                    DevPort = dataTable.Rows[0]["PortNumber"].ToString();


                }


                Con.Close();
            }


        }
    }
}
