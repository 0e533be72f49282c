/*
 * Reads parking-site employee and device allocation lists from SQL Server stored procedures and
 * serves them to managers as partial views. The three list methods each open a connection from the
 * DBConnection string, fill a DataTable and map every row to an EmployeeModel.
 * GetDeviceAllocateRecord and GetUserRecord copy session values into controller fields and put a
 * site list and one of those lists into ViewBag. GetUserRecord first has GetAllocatedCountManger
 * put total, active and inactive counts into ViewBag, and GetAllocatedCountAdmin fills the same
 * ViewBag keys without a site filter for Admin users. Exceptions in the two count methods are
 * written through ErrorController.AddError instead of being thrown.
 */
using ParkingSystem.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using System.Web;
using System.Web.Mvc;
using System.Diagnostics;
using System.Configuration;

namespace ParkingSystem.Controllers
{
    public partial class EmployeeController : Controller
    {
        /// <summary>
        /// Read when each controller instance is created; if the DBConnection entry is absent the
        /// indexer returns null, ToString throws, and the controller cannot be built.
        /// </summary>
        string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();
      
        /// <summary>
        /// GetAllocatedCountManger reassigns this field inside its using block, so after that call
        /// it holds a disposed connection.
        /// </summary>
        SqlConnection con = new SqlConnection();
        
        /// <summary>
        /// Lists the employees tied to a user name through SP_ViewAssignEmployeeManager, one model
        /// per row; a procedure that returns no rows gives an empty list.
        /// </summary>
        public List<EmployeeModel> ViewUserAllocationSite(string Username)
        {
            List<EmployeeModel> ListView = new List<EmployeeModel>();
            using (SqlConnection con1 = new SqlConnection(strconnect))
            {
                SqlCommand cmd = new SqlCommand("SP_ViewAssignEmployeeManager", con1);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Username", Username);
                SqlDataAdapter dadapter = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                con1.Open();
                // The explicit Open and Close bracket the fill, and the using block still disposes
                // the connection if Fill throws.
                dadapter.Fill(dt);
                con1.Close();
                foreach (DataRow dr in dt.Rows)
                {
                    // Convert.ToString turns a DBNull column into an empty string, but
                    // Convert.ToInt32 and Convert.ToBoolean throw on DBNull, so User_ID and Status
                    // must be non-null in every row. Status is kept twice: as a bool in Status1
                    // and as text in Status, which is "True" or "False" for a bit column.
                    ListView.Add(new EmployeeModel
                    {

                        User_ID = Convert.ToInt32(dr["User_ID"]),
                        User_Name = Convert.ToString(dr["User_Name"]),
                     
                        Mobile_No = Convert.ToString(dr["Mobil_No"]),
                        Email_Id = Convert.ToString(dr["Email_ID"]),
                        Designation = Convert.ToString(dr["User_Type"]),
                        EmpSiteID = Convert.ToString(dr["Site_ID"]),
                        EmpSiteName = Convert.ToString(dr["Site_Name"]),
                     
                        Status1 = Convert.ToBoolean(dr["Status"]),
                        Status = Convert.ToString(dr["Status"]),
                    });
                }
            }
            return ListView;
        }

        public List<EmployeeModel> ViewDeviceEmpAllocationManger(int Siteid)
        {
            List<EmployeeModel> ListView = new List<EmployeeModel>();
            using (SqlConnection con1 = new SqlConnection(strconnect))
            {
                SqlCommand cmd = new SqlCommand("SP_ViewEmpDetailsByStatusManager", con1);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@SiteID", Siteid);
                SqlDataAdapter dadapter = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                con1.Open();
                dadapter.Fill(dt);
                con1.Close();
                foreach (DataRow dr in dt.Rows)
                {
                    ListView.Add(new EmployeeModel
                    {
                        User_ID = Convert.ToInt32(dr["User_ID"]),
                        User_Name = Convert.ToString(dr["User_Name"]),
                     
                        Mobile_No = Convert.ToString(dr["Mobil_No"]),
                        Email_Id = Convert.ToString(dr["Email_ID"]),
                        Designation = Convert.ToString(dr["User_Type"]),
                   
                        Status = Convert.ToString(dr["Status"]),
                     

                    });
                }
            }
            return ListView;
        }


       //User Site Search for Manager
        public List<EmployeeModel> ViewDeviceAllocationList1(int Siteid)
        {
            // Lists device allocations at one site. The site columns here are SiteId and SiteName,
            // not Site_ID and Site_Name as in ViewUserAllocationSite, so each procedure's result
            // must carry its own column names.
            List<EmployeeModel> ListView = new List<EmployeeModel>();
            using (SqlConnection con1 = new SqlConnection(strconnect))
            {
                SqlCommand cmd = new SqlCommand("SP_ViewAllocationSiteDeviceUserManager", con1);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@SiteID", Siteid);
                SqlDataAdapter dadapter = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                con1.Open();
                dadapter.Fill(dt);
                con1.Close();
                foreach (DataRow dr in dt.Rows)
                {
                    // EmpDeviceNumber is filled from the DeviceName column and DeviceIMI from
                    // IMEINumber.
                    ListView.Add(new EmployeeModel
                    {
                        User_ID = Convert.ToInt32(dr["User_ID"]),
                        User_Name = Convert.ToString(dr["User_Name"]),
                      
                        Mobile_No = Convert.ToString(dr["Mobil_No"]),
                        Email_Id = Convert.ToString(dr["Email_ID"]),
                        Designation = Convert.ToString(dr["User_Type"]),
                        EmpSiteID = Convert.ToString(dr["SiteId"]),
                        EmpSiteName = Convert.ToString(dr["SiteName"]),
                        EmpDeviceID = Convert.ToString(dr["DeviceID"]),
                        EmpDeviceNumber = Convert.ToString(dr["DeviceName"]),
                        DeviceIMI = Convert.ToString(dr["IMEINumber"]),
                        Status1 = Convert.ToBoolean(dr["Status"]),
                        Status = Convert.ToString(dr["Status"]),


                    });
                }
            }
            return ListView;
        }
        public PartialViewResult GetDeviceAllocateRecord(int SiteID1)
        {
            // The test passes when any one of the five session keys is set, not all of them; each
            // key read further down must still be present or its ToString call throws.
            if (Session["UserName"] != null || Session["UserID"] != null ||
                Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                // Only the exact, case-sensitive string "Manager" gets the allocation list; any
                // other designation, and a session with none of the keys, both fall back to the
                // DeviceEmpAllocation partial.
                if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();

                    // Drops posted values so helpers in the partial render from the freshly loaded
                    // data instead of earlier form input.
                    ModelState.Clear();
                    // The site list is bound from the signed-in user's id, while the list below
                    // uses the SiteID1 argument rather than the session SiteID, so the caller
                    // chooses which site is shown.
                    ViewBag.SitedeptList1 = BindSiteDetailsByID(UserId);


                    ViewBag.Allotelist = ViewDeviceEmpAllocationManger(SiteID1);

                    return PartialView("_GetDeviceAllocateRecord");
                }
                else
                {
                    return PartialView("DeviceEmpAllocation");
                }

            }
            else
            {
                return PartialView("DeviceEmpAllocation");
            }

        }

        public PartialViewResult GetUserRecord(int SiteID1)
        {
            if (Session["UserName"] != null || Session["UserID"] != null ||
                Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId =Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();

                    ModelState.Clear();
                    
                    ViewBag.SitedeptList1 = BindSiteDetailsByID(UserId);

                    // Runs before the return so ViewBag.Total, TotalActive and TotalInActive are
                    // already set when _GetUserRecord renders; a count procedure that returns no
                    // rows leaves its key unset.
                    GetAllocatedCountManger(SiteID1);

                    ViewBag.DeviceAllotedlist = ViewDeviceAllocationList1(SiteID1);

                    return PartialView("_GetUserRecord");
                }
                else
                {
                    return PartialView("DeviceEmpAllocation");
                }

            }
            else
            {
                return PartialView("DeviceEmpAllocation");
            }

        }

        /// <summary>
        /// Runs three count procedures for one site on a single connection and stores the first
        /// row's value of each in ViewBag as a string. Exceptions are logged and swallowed, so a
        /// failure partway leaves the later counts unset.
        /// </summary>
        public void GetAllocatedCountManger(int SiteID)
        {
            try
            {
                // Close between commands lets the same connection object be reopened for the next
                // procedure; the using disposes it at the end.
                using (con = new SqlConnection(strconnect))
                {
                    SqlCommand cmd = new SqlCommand("SP_GetActiveTotalDevCountManger", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@SiteID", SiteID);

                    SqlDataAdapter dadapter = new SqlDataAdapter(cmd);
                    DataTable dtrecords = new DataTable();

                    con.Open();
                    dadapter.Fill(dtrecords);


                    // Only the first row is read: a single row with TotalCount 12 gives
                    // ViewBag.Total "12", and an empty result leaves ViewBag.Total unset.
                    if (dtrecords.Rows.Count > 0)
                    {
                        ViewBag.Total = dtrecords.Rows[0]["TotalCount"].ToString();
                       
                    }
                    con.Close();

                    SqlCommand cmd1 = new SqlCommand("SP_AllocatedTotalCountActive", con);
                    cmd1.CommandType = CommandType.StoredProcedure;
                    cmd1.Parameters.AddWithValue("@SiteID", SiteID);

                    SqlDataAdapter dadapter1 = new SqlDataAdapter(cmd1);
                    DataTable dtrecords11 = new DataTable();

                    con.Open();
                    dadapter1.Fill(dtrecords11);


                    if (dtrecords11.Rows.Count > 0)
                    {
                        ViewBag.TotalActive = dtrecords11.Rows[0]["UserTotalCount"].ToString();
                       
                    }
                    con.Close();

                    SqlCommand cmd2 = new SqlCommand("SP_AllocatedTotalCountInactive", con);
                    cmd2.CommandType = CommandType.StoredProcedure;
                    cmd2.Parameters.AddWithValue("@SiteID", SiteID);

                    SqlDataAdapter dadapter2 = new SqlDataAdapter(cmd2);


                    DataTable dtrecords1 = new DataTable();
                    // SqlDataAdapter.Fill opens a closed connection itself and closes it again, so
                    // this query does not depend on the Open that follows.
                    dadapter2.Fill(dtrecords1);
                    con.Open();
                    if (dtrecords1.Rows.Count > 0)
                    {
                        ViewBag.TotalInActive = dtrecords1.Rows[0]["UserTotalCount"].ToString();
                    }

                    con.Close();
                }
               

            }
            catch (Exception ex)
            {
                //save exce message in to database
                UserName = Session["UserName"].ToString();


                String exc_Message = ex.Message;
                // Passing true captures file names and line numbers when debug symbols are
                // present; without them GetFileName returns null and the line is 0.
                StackTrace st = new StackTrace(ex, true);

                // The last frame of an exception's trace is the outermost one, which is this
                // catching method, so the logged path, method and line point here rather than at
                // the deeper call where the error arose.
                string path = st.GetFrame(st.FrameCount - 1).GetFileName();
                string methodName = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();


                int line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string ExceptionType = ex.GetType().Name;

                ErrorController Err = new ErrorController();
                ErrorModel emodel = new ErrorModel();


                emodel.ErrorLine = line;
                emodel.ErrorMessage = exc_Message;
                emodel.ErrorMethodEvent = methodName;
                emodel.ErrorPath = path;
                emodel.ErrorType = ExceptionType;
                emodel.ErrUserName = UserName;


                // The exception is not rethrown, so this record is the only trace of the failure
                // and the caller still renders its view.
                Err.AddError(emodel);
            }
        }

        /// <summary>
        /// Fills the same three ViewBag counts as GetAllocatedCountManger from parameterless
        /// procedures, and only when the session designation is "Admin".
        /// </summary>
        public void GetAllocatedCountAdmin()
        {
            try
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    using (SqlConnection con = new SqlConnection(strconnect))
                    {
                        SqlCommand cmd = new SqlCommand("SP_GetActiveDeviceCount", con);
                        cmd.CommandType = CommandType.StoredProcedure;


                        SqlDataAdapter dadapter = new SqlDataAdapter(cmd);
                        DataTable dtrecords = new DataTable();
                        // Fill opens and closes the closed connection on its own, so the query has
                        // already run before this Open.
                        dadapter.Fill(dtrecords);
                        con.Open();


                        if (dtrecords.Rows.Count > 0)
                        {
                            ViewBag.Total = dtrecords.Rows[0]["TotalCount"].ToString();

                        }
                        con.Close();

                        SqlCommand cmd1 = new SqlCommand("SP_AllocatedTotalCountActive1", con);
                        cmd1.CommandType = CommandType.StoredProcedure;
                       

                        SqlDataAdapter dadapter1 = new SqlDataAdapter(cmd1);
                        DataTable dtrecords11 = new DataTable();
                        dadapter1.Fill(dtrecords11);
                        con.Open();


                        if (dtrecords11.Rows.Count > 0)
                        {
                            ViewBag.TotalActive = dtrecords11.Rows[0]["UserTotalCount"].ToString();

                        }
                        con.Close();

                        SqlCommand cmd2 = new SqlCommand("SP_AllocatedTotalCountInActive1", con);
                        cmd2.CommandType = CommandType.StoredProcedure;
                       

                        SqlDataAdapter dadapter2 = new SqlDataAdapter(cmd2);


                        DataTable dtrecords1 = new DataTable();
                        // Here the connection is opened before Fill, and Fill leaves an already
                        // open connection open, so the Close below is what closes it.
                        con.Open();
                        dadapter2.Fill(dtrecords1);
                        if (dtrecords1.Rows.Count > 0)
                        {
                            ViewBag.TotalInActive = dtrecords1.Rows[0]["UserTotalCount"].ToString();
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
                //save exce message in to database
                UserName = Session["UserName"].ToString();


                // Logged the same way as in GetAllocatedCountManger; a missing Designation key
                // also ends up here, because its ToString call throws inside the try.
                String exc_Message = ex.Message;
                StackTrace st = new StackTrace(ex, true);

                string path = st.GetFrame(st.FrameCount - 1).GetFileName();
                string methodName = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();


                int line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                string ExceptionType = ex.GetType().Name;

                ErrorController Err = new ErrorController();
                ErrorModel emodel = new ErrorModel();


                emodel.ErrorLine = line;
                emodel.ErrorMessage = exc_Message;
                emodel.ErrorMethodEvent = methodName;
                emodel.ErrorPath = path;
                emodel.ErrorType = ExceptionType;
                emodel.ErrUserName = UserName;


                Err.AddError(emodel);
            }
        }

        /// <summary>
        /// Static, so one generator is shared by all controller instances in the process; it is
        /// seeded once from the clock ticks, and the cast to int keeps only their low 32 bits.
        /// </summary>
        private static Random random = new Random((int)DateTime.Now.Ticks);

    }
}
