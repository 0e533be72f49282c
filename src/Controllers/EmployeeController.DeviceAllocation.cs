/*
 * Serves the screens that allocate devices to employees. Page actions read the logged-in user's
 * details from session and copy them into controller fields shared across the partial class. They
 * then pick the model by role: Admin gets lists fetched without a site argument, while Manager and
 * Supervisor get lists fetched for the session SiteID. The JSON actions are called from those
 * pages to fetch one employee, the sites allotted to an employee, or the devices of a site, or to
 * perform an allocation, and each hands the data work to SiteAllocationDeAllocation. The list
 * helpers each run one stored procedure through a SqlDataAdapter into a DataTable and map its rows
 * into EmployeeModel objects. When a JSON action throws, its catch block records the exception
 * through ErrorController.AddError and answers with a fallback JSON result.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data;
using ParkingSystem.Models;

namespace ParkingSystem.Controllers
{

    public partial class EmployeeController : Controller
    {
        /// <summary>
        /// GET page listing employees for device allocation. The outer test lets the request in
        /// when any one of the five session keys holds a value, and the role stored under
        /// Designation then decides the model. Admin gets the list from ViewDeviceEmpAllocation,
        /// while Manager and Supervisor get ViewDeviceEmpAllocationManger for the session SiteID.
        /// Every other role, like a request with none of the keys, is redirected to
        /// UserLogin/LogIn.
        /// </summary>
        [HttpGet]
        public ActionResult DeviceEmpAllocation()
        {
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    // Session values are copied into controller fields so that helpers called
                    // later in this request can use them. Convert.ToInt32 returns 0 for a missing
                    // UserID or SiteID key and throws FormatException for non-numeric text.
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();
                    // Clearing ModelState before rendering makes the view's form helpers take
                    // their values from the returned model rather than from entries already held
                    // in ModelState for this request.
                    ModelState.Clear();
                    return View(ViewDeviceEmpAllocation());
                }
                else if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();
                    ModelState.Clear();

                    // Only the Manager view gets SitedeptList1, the site list that
                    // BindSiteDetailsByID builds for this manager's UserId; the Supervisor branch
                    // below renders the same kind of model without it.
                    ViewBag.SitedeptList1 = BindSiteDetailsByID(UserId);
                    return View(ViewDeviceEmpAllocationManger(SiteID));
                }
                else if (Session["Designation"].ToString() == "Supervisor")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();
                    ModelState.Clear();

                    return View(ViewDeviceEmpAllocationManger(SiteID));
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
        /// Returns each row of SP_GetSiteNameID as an EmployeeModel whose ID is the Site_ID text
        /// and whose Name is Site_Name. An empty result gives an empty list, and the using block
        /// disposes the connection even if Fill throws.
        /// </summary>
        public List<EmployeeModel> AllocatedSiteDetails()
        {

            using (SqlConnection con = new SqlConnection(strconnect))
            {

                List<EmployeeModel> SitedeptList = new List<EmployeeModel>();

                SqlCommand cmd = new SqlCommand("SP_GetSiteNameID", con);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sa = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                con.Open();
                sa.Fill(dt);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    EmployeeModel dept = new EmployeeModel();
                    dept.ID = Convert.ToString(dt.Rows[i]["Site_ID"]);
                    dept.Name = dt.Rows[i]["Site_Name"].ToString();
                    SitedeptList.Add(dept);
                }

                con.Close();
                return SitedeptList;
            }
        }

        /// <summary>
        /// Loads employee rows from SP_ViewEmpDetailsByStatus, which is called without parameters,
        /// and maps each DataRow to an EmployeeModel. This list is the Admin model in
        /// DeviceEmpAllocation.
        /// </summary>
        public List<EmployeeModel> ViewDeviceEmpAllocation()
        {
            var EmpModel = new List<EmployeeModel>();
            using (SqlConnection conn = new SqlConnection(strconnect))
            {
                SqlCommand cmd = new SqlCommand("SP_ViewEmpDetailsByStatus", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                conn.Open();
                da.Fill(dt);
                // The DataTable holds its own copy of the rows, so the connection can be closed
                // before they are mapped.
                conn.Close();
                foreach (DataRow row in dt.Rows)
                {
                    // Column names differ from property names here: Mobil_No fills Mobile_No and
                    // User_Type fills Designation. A DBNull User_ID makes Convert.ToInt32 throw
                    // InvalidCastException, while DBNull in a string column becomes an empty
                    // string.
                    EmpModel.Add(new EmployeeModel()
                    {
                        User_ID = Convert.ToInt32(row["User_ID"]),
                        User_Name = Convert.ToString(row["User_Name"]),
                        Mobile_No = Convert.ToString(row["Mobil_No"]),
                        Email_Id = Convert.ToString(row["Email_ID"]),
                        Designation = Convert.ToString(row["User_Type"]),
                        Status = Convert.ToString(row["Status"])
                    });
                }
            }
            return EmpModel;
        }

        /// <summary>
        /// JSON endpoint returning one employee's allocation record. Admin, Manager and Supervisor
        /// run identical code: it asks SiteAllocationDeAllocation.EmployeeByID for the list tied to
        /// ID and keeps the first element whose User_ID equals ID. List.Find yields null when
        /// nothing matches. Any other role, or a request with no session keys, gets the JSON of
        /// UserAllocationSite instead.
        /// </summary>
        public JsonResult GetbyEmpID(int ID)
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
                        var emp = new AllocationSite();
                        SiteAllocationDeAllocation en = new SiteAllocationDeAllocation();
                        // Find filters on User_ID again, so a list that also holds other users'
                        // entries still yields the right one. For example, with ID 12 and entries
                        // for User_ID 9 and 12, the second entry is returned.
                        AllocationSite rows = en.EmployeeByID(ID).Find(x => x.User_ID.Equals(ID));
                        // JsonRequestBehavior.AllowGet is needed for MVC to write JSON in reply to
                        // a GET request; without it such a request ends in an
                        // InvalidOperationException.
                        return Json(rows, JsonRequestBehavior.AllowGet);
                    }
                    else if (Session["Designation"].ToString() == "Manager")
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation1 = Session["Designation"].ToString();
                        var emp = new AllocationSite();
                        SiteAllocationDeAllocation en = new SiteAllocationDeAllocation();
                        AllocationSite rows = en.EmployeeByID(ID).Find(x => x.User_ID.Equals(ID));
                        return Json(rows, JsonRequestBehavior.AllowGet);

                    }
                    else if (Session["Designation"].ToString() == "Supervisor")
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation1 = Session["Designation"].ToString();
                        var emp = new AllocationSite();
                        SiteAllocationDeAllocation en = new SiteAllocationDeAllocation();
                        AllocationSite rows = en.EmployeeByID(ID).Find(x => x.User_ID.Equals(ID));
                        return Json(rows, JsonRequestBehavior.AllowGet);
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
                // Before answering, the catch logs the failure. It builds an ErrorModel from the
                // exception's message and type name plus the session's UserName, then passes it to
                // AddError on a new ErrorController.
                UserName = Session["UserName"].ToString();
                string message = e.Message;
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
                // In a StackTrace built from an exception, frame 0 is where the exception was
                // thrown and the last frame, FrameCount - 1, is the method that caught it. The
                // path, method and line saved here therefore point at the call site inside this
                // action. File and line come from debug symbols; without them GetFileName returns
                // null and GetFileLineNumber returns 0.
                string filepath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string methodName = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int errorlinenumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string errorType = e.GetType().Name;
                var errorController = new ErrorController();
                var errorModel = new ErrorModel();
                errorModel.ErrorLine = errorlinenumber;
                errorModel.ErrorMessage = message;
                errorModel.ErrorMethodEvent = methodName;
                errorModel.ErrorPath = filepath;
                errorModel.ErrorType = errorType;
                errorModel.ErrUserName = UserName;
                errorController.AddError(errorModel);

                // After logging, the response is the same UserAllocationSite fallback that other
                // roles receive.
                return Json(UserAllocationSite());
            }
        }

        /// <summary>
        /// Runs SP_ViewEmpByIDAllocatedSite for one employee id and maps each row's Site_ID and
        /// Site_Name into an EmployeeModel. AddWithValue sends id as an int parameter, and a result
        /// with no rows gives an empty list.
        /// </summary>
        public List<EmployeeModel> AllocatedSite(int id)
        {
            using (SqlConnection conn = new SqlConnection(strconnect))
            {
                List<EmployeeModel> SitedeptList = new List<EmployeeModel>();
                SqlCommand cmd = new SqlCommand("SP_ViewEmpByIDAllocatedSite", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@ID", id);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                conn.Open();
                da.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    EmployeeModel site = new EmployeeModel();
                    site.ID = dt.Rows[i]["Site_ID"].ToString();
                    site.Name = dt.Rows[i]["Site_Name"].ToString();
                    SitedeptList.Add(site);
                }

                conn.Close();
                return SitedeptList;
            }
        }

        /// <summary>
        /// GET JSON endpoint returning the sites allotted to employee ID. Unlike the other actions
        /// it does not branch on role: whenever the session test passes, it returns
        /// SiteAllocationDeAllocation.AllocatedSiteDetails(ID) copied into a List. That call is the
        /// overload on that class taking an ID, not the parameterless method of this controller.
        /// Otherwise the UserAllocationSite JSON is returned.
        /// </summary>
        [HttpGet]
        public JsonResult BindAllotedsite(int ID)
        {

            try
            {

                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();
                    var EmpModel = new AllocationSite();
                    SiteAllocationDeAllocation en = new SiteAllocationDeAllocation();
                    List<AllocationSite> rows = en.AllocatedSiteDetails(ID).ToList<AllocationSite>();
                    return Json(rows, JsonRequestBehavior.AllowGet);

                }
                else
                {
                    return Json(UserAllocationSite(), JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception e)
            {
                // This catch repeats the logging pattern of GetbyEmpID, so a failed lookup is
                // recorded with this action's frame and answered with the UserAllocationSite
                // fallback.
                UserName = Session["UserName"].ToString();
                string message = e.Message;
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
                string filepath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string methodName = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int errorlinenumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string errorType = e.GetType().Name;
                var errorController = new ErrorController();
                var errorModel = new ErrorModel();
                errorModel.ErrorLine = errorlinenumber;
                errorModel.ErrorMessage = message;
                errorModel.ErrorMethodEvent = methodName;
                errorModel.ErrorPath = filepath;
                errorModel.ErrorType = errorType;
                errorModel.ErrUserName = UserName;
                errorController.AddError(errorModel);

                return Json(UserAllocationSite());
            }
        }

        /// <summary>
        /// JSON endpoint listing the devices of one site for the allocation form. All three
        /// recognised roles make the same call, BindDeviceBySiteID, passing Sitename exactly as the
        /// client sent it. An unrecognised role, or no session, gets the JSON form of the result
        /// built by the DeviceEmpAllocation page action.
        /// </summary>
        public JsonResult BindDeviceBySite(string Sitename)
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
                        var device = new AllocationSite();

                        SiteAllocationDeAllocation en = new SiteAllocationDeAllocation();
                        // ToList turns the returned sequence into a fixed list before it is
                        // serialised.
                        List<AllocationSite> deviceList = en.BindDeviceBySiteID(Sitename).ToList<AllocationSite>();

                        return Json(deviceList, JsonRequestBehavior.AllowGet);

                    }
                    else if (Session["Designation"].ToString() == "Manager")
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation1 = Session["Designation"].ToString();
                        var device = new AllocationSite();

                        SiteAllocationDeAllocation en = new SiteAllocationDeAllocation();
                        List<AllocationSite> deviceList = en.BindDeviceBySiteID(Sitename).ToList<AllocationSite>();

                        return Json(deviceList, JsonRequestBehavior.AllowGet);


                    }
                    else if (Session["Designation"].ToString() == "Supervisor")
                    {

                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation1 = Session["Designation"].ToString();
                        var device = new AllocationSite();

                        SiteAllocationDeAllocation en = new SiteAllocationDeAllocation();
                        List<AllocationSite> deviceList = en.BindDeviceBySiteID(Sitename).ToList<AllocationSite>();

                        return Json(deviceList, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        return Json(DeviceEmpAllocation(), JsonRequestBehavior.AllowGet);
                    }
                }
                else
                {
                    return Json(DeviceEmpAllocation(), JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception e)
            {
                // The failure is logged as in the other JSON actions; the fallback here is the
                // DeviceEmpAllocation page action above.
                UserName = Session["UserName"].ToString();
                string message = e.Message;
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
                string filepath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string methodName = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int errorlinenumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string errorType = e.GetType().Name;
                var errorController = new ErrorController();
                var errorModel = new ErrorModel();
                errorModel.ErrorLine = errorlinenumber;
                errorModel.ErrorMessage = message;
                errorModel.ErrorMethodEvent = methodName;
                errorModel.ErrorPath = filepath;
                errorModel.ErrorType = errorType;
                errorModel.ErrUserName = UserName;
                errorController.AddError(errorModel);

                return Json(DeviceEmpAllocation());
            }
        }

        /// <summary>
        /// JSON endpoint that allocates device Deviceid to user Userid at the site named Site. Each
        /// recognised role first looks the site up by name with SP_GetSiteDetailsByName. It then
        /// passes the site's Site_ID, the two ids, and the session's UserName, SiteName and role to
        /// SiteAllocationDeAllocation.DeviceAllocation, returning what that call reports.
        /// </summary>
        public JsonResult DeviceAllocate(string Site, string Deviceid, string Userid)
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
                        var date = new AllocationSite();
                        SiteAllocationDeAllocation en = new SiteAllocationDeAllocation();
                        // SqlDataAdapter.Fill opens a closed connection itself and closes it again
                        // afterwards, which is why no Open call is needed; the using block still
                        // disposes the connection.
                        using (SqlConnection con = new SqlConnection(strconnect))
                        {
                            SqlCommand sqlCmd2 = new SqlCommand("SP_GetSiteDetailsByName", con);
                            sqlCmd2.CommandType = CommandType.StoredProcedure;
                            sqlCmd2.Parameters.AddWithValue("@SiteName", Site);
                            SqlDataAdapter sqlSda2 = new SqlDataAdapter(sqlCmd2);
                            DataTable sqlDta2 = new DataTable();
                            sqlSda2.Fill(sqlDta2);

                            // Only the first matching row is used. For example, if Site is "North"
                            // and the procedure returns one row with Site_ID 7, DeviceAllocation
                            // receives "7" as text together with Deviceid and Userid unchanged.
                            // When the name matches no row, control leaves the using block and the
                            // DeviceEmpAllocation fallback is returned, so DeviceAllocation is
                            // never called.
                            if (sqlDta2.Rows.Count > 0)
                            {
                                var Siteid = sqlDta2.Rows[0]["Site_ID"].ToString();
                                var status = sqlDta2.Rows[0]["Status"].ToString();
                                // SiteName here is the session's own site name, not the Site
                                // argument; the site being allocated reaches DeviceAllocation only
                                // through Siteid.
                                return Json(en.DeviceAllocation(Siteid, Deviceid, Userid, UserName, SiteName, Designation1), JsonRequestBehavior.AllowGet);
                            }
                        }
                        return Json(DeviceEmpAllocation());
                    }
                    else if (Session["Designation"].ToString() == "Manager")
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation1 = Session["Designation"].ToString();
                        var date = new AllocationSite();
                        SiteAllocationDeAllocation en = new SiteAllocationDeAllocation();
                        using (SqlConnection con = new SqlConnection(strconnect))
                        {
                            SqlCommand sqlCmd2 = new SqlCommand("SP_GetSiteDetailsByName", con);
                            sqlCmd2.CommandType = CommandType.StoredProcedure;
                            sqlCmd2.Parameters.AddWithValue("@SiteName", Site);
                            SqlDataAdapter sqlSda2 = new SqlDataAdapter(sqlCmd2);
                            DataTable sqlDta2 = new DataTable();
                            sqlSda2.Fill(sqlDta2);

                            // The Manager branch repeats the Admin lookup and call; the role shows
                            // up only in the Designation1 value passed along.
                            if (sqlDta2.Rows.Count > 0)
                            {
                                var Siteid = sqlDta2.Rows[0]["Site_ID"].ToString();
                                var status = sqlDta2.Rows[0]["Status"].ToString();
                                return Json(en.DeviceAllocation(Siteid, Deviceid, Userid, UserName, SiteName, Designation1), JsonRequestBehavior.AllowGet);
                            }
                        }
                        return Json(DeviceEmpAllocation());

                    }
                    else if (Session["Designation"].ToString() == "Supervisor")
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation1 = Session["Designation"].ToString();
                        var date = new AllocationSite();
                        SiteAllocationDeAllocation en = new SiteAllocationDeAllocation();
                        using (SqlConnection con = new SqlConnection(strconnect))
                        {
                            SqlCommand sqlCmd2 = new SqlCommand("SP_GetSiteDetailsByName", con);
                            sqlCmd2.CommandType = CommandType.StoredProcedure;
                            sqlCmd2.Parameters.AddWithValue("@SiteName", Site);
                            SqlDataAdapter sqlSda2 = new SqlDataAdapter(sqlCmd2);
                            DataTable sqlDta2 = new DataTable();
                            sqlSda2.Fill(sqlDta2);

                            if (sqlDta2.Rows.Count > 0)
                            {
                                var Siteid = sqlDta2.Rows[0]["Site_ID"].ToString();
                                var status = sqlDta2.Rows[0]["Status"].ToString();
                                return Json(en.DeviceAllocation(Siteid, Deviceid, Userid, UserName, SiteName, Designation1), JsonRequestBehavior.AllowGet);
                            }
                        }
                        return Json(DeviceEmpAllocation());
                    }
                    else
                    {
                        return Json(DeviceEmpAllocation(), JsonRequestBehavior.AllowGet);
                    }
                }
                else
                {
                    return Json(DeviceEmpAllocation(), JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception e)
            {
                // The exception is logged in the same way as the other JSON actions, and the
                // DeviceEmpAllocation fallback is returned.
                UserName = Session["UserName"].ToString();
                string message = e.Message;
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
                string filepath = st.GetFrame(st.FrameCount - 1).GetFileName();
                string methodName = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                int errorlinenumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string errorType = e.GetType().Name;
                var errorController = new ErrorController();
                var errorModel = new ErrorModel();
                errorModel.ErrorLine = errorlinenumber;
                errorModel.ErrorMessage = message;
                errorModel.ErrorMethodEvent = methodName;
                errorModel.ErrorPath = filepath;
                errorModel.ErrorType = errorType;
                errorModel.ErrUserName = UserName;
                errorController.AddError(errorModel);

                return Json(DeviceEmpAllocation());
            }
        }

        /// <summary>
        /// Page listing current device allocations. Admin gets the list from
        /// ViewDeviceAllocationList, after GetAllocatedCountAdmin runs. Manager and Supervisor get
        /// ViewDeviceAllocationList1 for the session SiteID, after GetAllocatedCountManger(SiteID);
        /// only Manager also gets the SitedeptList1 site list. Other roles, and requests with none
        /// of the session keys, are redirected to the login page.
        /// </summary>
        public ActionResult ViewAllocationDevice()
        {
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    ModelState.Clear();
                    GetAllocatedCountAdmin();
                    return View(ViewDeviceAllocationList());
                }
                else if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    ModelState.Clear();
                    ViewBag.SitedeptList1 = BindSiteDetailsByID(UserId);

                    GetAllocatedCountManger(SiteID);
                    return View(ViewDeviceAllocationList1(SiteID));
                }
                else if (Session["Designation"].ToString() == "Supervisor")
                {
                    // The Supervisor branch reads UserName, SiteName, Designation and SiteID from
                    // session but not UserID; the calls that follow in this branch take only
                    // SiteID as an argument.
                    UserName = Session["UserName"].ToString();
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();
                   SiteID = Convert.ToInt32(Session["SiteID"]);
                    ModelState.Clear();

                    GetAllocatedCountManger(SiteID);
                    return View(ViewDeviceAllocationList1(SiteID));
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
        /// Loads every row of SP_ViewAllocationSiteDeviceUser, each carrying user, site and device
        /// columns, and maps it into one EmployeeModel per row. The result is the Admin model in
        /// ViewAllocationDevice.
        /// </summary>
        public List<EmployeeModel> ViewDeviceAllocationList()
        {

            var empmodel = new List<EmployeeModel>();
            using (SqlConnection conn = new SqlConnection(strconnect))
            {
                SqlCommand cmd = new SqlCommand("SP_ViewAllocationSiteDeviceUser", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                conn.Open();
                da.Fill(dt);
                conn.Close();
                // Status is read twice, once by Convert.ToBoolean into Status1 and once by
                // Convert.ToString into Status. A bit value of 1 gives true and "True". A DBNull
                // Status makes Convert.ToBoolean throw InvalidCastException, just as a DBNull
                // User_ID does in Convert.ToInt32.
                foreach (DataRow row in dt.Rows)
                {
                    // As in ViewDeviceEmpAllocation, Mobil_No fills Mobile_No and User_Type fills
                    // Designation. SiteId, SiteName, DeviceID, DeviceName and IMEINumber fill the
                    // EmpSite, EmpDevice and DeviceIMI fields.
                    empmodel.Add(new EmployeeModel()
                    {
                        User_ID = Convert.ToInt32(row["User_ID"]),
                        User_Name = Convert.ToString(row["User_Name"]),
                        Mobile_No = Convert.ToString(row["Mobil_No"]),
                        Email_Id = Convert.ToString(row["Email_ID"]),
                        Designation = Convert.ToString(row["User_Type"]),
                        EmpSiteID = Convert.ToString(row["SiteId"]),
                        EmpSiteName = Convert.ToString(row["SiteName"]),
                        EmpDeviceID = Convert.ToString(row["DeviceID"]),
                        EmpDeviceNumber = Convert.ToString(row["DeviceName"]),
                        DeviceIMI = Convert.ToString(row["IMEINumber"]),
                        Status1 = Convert.ToBoolean(row["Status"]),
                        Status = Convert.ToString(row["Status"])
                    });
                }
            }

            // An empty result set returns an empty list, which the view receives as its model.
            return empmodel;
        }
    }
}
