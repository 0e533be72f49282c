/*
 * Handles device de-allocation and a manager's employee listing for this controller.
 * DeAllocateDevice copies the caller's identity from session into controller fields, branches on
 * the caller's role, and runs the de-assign stored procedure. Manager and Supervisor callers must
 * first pass a site check against their own sites from BindSiteDetailsByID. ViewEmployeeManager
 * and GetRecord build view data: GetEmployeeCountBySITEID writes site counts into ViewBag, the
 * caller's site list becomes the dropdown, and employee rows come from SP_ViewEmpDetailsManager.
 * Exceptions in DeAllocateDevice and in count loading are recorded through
 * ErrorController.AddError instead of being rethrown.
 */
using ApiDbProcessor.EmployeeMgmt;
using ApiDbProcessor.FileMgmt;
using ParkingSystem.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace ParkingSystem.Controllers
{
    public partial class EmployeeController : Controller
    {
        /// <summary>
        /// Posted action, guarded by an anti-forgery token, that detaches device deviceid1 from
        /// employee empid at site Siteid1 and then redirects. Admin callers may target any site.
        /// Manager and Supervisor callers only reach the procedure when Siteid1 is one of their own
        /// sites; any other designation is sent to login.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeAllocateDevice(int empid, int Siteid1, int deviceid1)
        {
            try
            {
                // The body runs when at least one of the five session entries is present; when
                // none is present, control falls to the login redirect after this block.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    // These controller fields feed the @CreatedBy, @SSitename and @Designation
                    // parameters below, and UserId drives the site checks in the Manager and
                    // Supervisor branches.
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();

                    // The Admin branch has no site check, so whatever site ID is posted goes
                    // straight to the procedure.
                    if (Session["Designation"].ToString() == "Admin")
                    {
                        // DeviceCon is a field rather than a local; the using block still disposes
                        // it when the block ends.
                        using (DeviceCon = new SqlConnection(strconnect))
                        {
                            SqlCommand DevicesqlCmd = new SqlCommand("SP_GetDeassignDevice", DeviceCon)
                            {
                                Connection = DeviceCon,
                                CommandType = CommandType.StoredProcedure
                            };
                            // empid is passed as @Userid, and the caller's own name, session site
                            // name and designation go along with the target IDs.
                            DevicesqlCmd.Parameters.AddWithValue("@Userid", empid);
                            DevicesqlCmd.Parameters.AddWithValue("@SiteID", Siteid1);
                            DevicesqlCmd.Parameters.AddWithValue("@DeviceID", deviceid1);
                            DevicesqlCmd.Parameters.AddWithValue("@CreatedBy", UserName);
                            DevicesqlCmd.Parameters.AddWithValue("@SSitename", SiteName);
                            DevicesqlCmd.Parameters.AddWithValue("@Designation", Designation1);

                            DeviceCon.Open();
                            // ExecuteNonQuery returns the affected row count, so any positive
                            // count is treated as success; a count of zero or below takes the
                            // failure message.
                            if (DevicesqlCmd.ExecuteNonQuery() > 0)
                            {
                                ViewBag.Message = "Device De-Allocate Successfully";
                                
                            }
                            else
                            {
                                ViewBag.Message = "Device De-Allocate Failed";
                                
                            }
                            DeviceCon.Close();
                        }
                        // The redirect happens whether the procedure reported success or failure.
                        return RedirectToAction("ViewAllocationDevice");
                    }

                    else if (Session["Designation"].ToString() == "Manager")
                    {
                        // Site IDs come back from BindSiteDetailsByID as strings, so Siteid1 is
                        // converted before comparing; for example, Siteid1 = 12 matches only an
                        // entry whose EmpSiteID is "12". With no match, the caller is redirected
                        // and the procedure never runs.
                        if (!BindSiteDetailsByID(UserId).Exists(s => s.EmpSiteID == Convert.ToString(Siteid1)))
                        {
                            // A site outside the caller's list redirects silently, with no message
                            // set.
                            return RedirectToAction("ViewAllocationDevice");
                        }
                        using (DeviceCon = new SqlConnection(strconnect))
                        {
                            SqlCommand DevicesqlCmd = new SqlCommand("SP_GetDeassignDevice", DeviceCon)
                            {
                                Connection = DeviceCon,
                                CommandType = CommandType.StoredProcedure
                            };
                            DevicesqlCmd.Parameters.AddWithValue("@Userid", empid);
                            DevicesqlCmd.Parameters.AddWithValue("@SiteID", Siteid1);
                            DevicesqlCmd.Parameters.AddWithValue("@DeviceID", deviceid1);
                            DevicesqlCmd.Parameters.AddWithValue("@CreatedBy", UserName);
                            DevicesqlCmd.Parameters.AddWithValue("@SSitename", SiteName);
                            DevicesqlCmd.Parameters.AddWithValue("@Designation", Designation1);

                            DeviceCon.Open();
                            if (DevicesqlCmd.ExecuteNonQuery() > 0)
                            {
                                ViewBag.Message = "Device De-Allocate Successfully";
                            }
                            else
                            {
                                ViewBag.Message = "Device De-Allocate Failed";
                            }
                            DeviceCon.Close();
                        }
                        return RedirectToAction("ViewAllocationDevice");
                    }

                    else if (Session["Designation"].ToString() == "Supervisor")
                    {
                        // Supervisors get the same own-site check as Managers before the same
                        // procedure runs.
                        if (!BindSiteDetailsByID(UserId).Exists(s => s.EmpSiteID == Convert.ToString(Siteid1)))
                        {
                            return RedirectToAction("ViewAllocationDevice");
                        }
                        using (DeviceCon = new SqlConnection(strconnect))
                        {
                            SqlCommand DevicesqlCmd = new SqlCommand("SP_GetDeassignDevice", DeviceCon)
                            {
                                Connection = DeviceCon,
                                CommandType = CommandType.StoredProcedure
                            };
                            DevicesqlCmd.Parameters.AddWithValue("@Userid", empid);
                            DevicesqlCmd.Parameters.AddWithValue("@SiteID", Siteid1);
                            DevicesqlCmd.Parameters.AddWithValue("@DeviceID", deviceid1);
                            DevicesqlCmd.Parameters.AddWithValue("@CreatedBy", UserName);
                            DevicesqlCmd.Parameters.AddWithValue("@SSitename", SiteName);
                            DevicesqlCmd.Parameters.AddWithValue("@Designation", Designation1);

                            DeviceCon.Open();
                            if (DevicesqlCmd.ExecuteNonQuery() > 0)
                            {
                                ViewBag.Message = "Device De-Allocate Successfully";
                            }
                            else
                            {
                                ViewBag.Message = "Device De-Allocate Failed";
                            }
                            DeviceCon.Close();
                        }
                        return RedirectToAction("ViewAllocationDevice");
                    }
                    else
                    {
                        // Any designation other than Admin, Manager or Supervisor is sent back to
                        // the login page.
                        return RedirectToAction("LogIn", "UserLogin");
                    }

                }
                return RedirectToAction("LogIn", "UserLogin");
            }
            catch (Exception ex)
            {
                // Error details are taken from the last frame of the exception's stack trace: its
                // file, method and line. They are stored with the session user name so that
                // AddError can record them.
                UserName = Session["UserName"].ToString();
                String Err = ex.Message;
                System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace(ex, true);
                string File = trace.GetFrame(trace.FrameCount - 1).GetFileName();
                string Ss = trace.GetFrame(trace.FrameCount - 1).GetMethod().ToString();
                int Line = trace.GetFrame(trace.FrameCount - 1).GetFileLineNumber();
                String ExceptionType = ex.GetType().Name;
                // ErrorController is created directly here only so its AddError method can store
                // the error record.
                ErrorController objerror = new ErrorController();
                ErrorModel objerrorModel = new ErrorModel();
                objerrorModel.ErrorLine = Line;
                objerrorModel.ErrorMessage = Err;
                objerrorModel.ErrorMethodEvent = Ss;
                objerrorModel.ErrorPath = File;
                objerrorModel.ErrorType = ExceptionType;
                objerrorModel.ErrUserName = UserName;
                objerror.AddError(objerrorModel);              
            }
            // This line is reached only after an exception was logged, and it sends the user back
            // to the allocation list.
            return RedirectToAction("ViewAllocationDevice");
        }
       

        /// <summary>
        /// Manager-only page for the manager's session site. It fills the ViewBag counts, the
        /// manager's site list and the employee list before rendering; any other designation is
        /// redirected to login.
        /// </summary>
        public ActionResult ViewEmployeeManager()
        {
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();
                    
                    // This call writes ViewBag.Total, TotalActive and TotalInActive. It has to run
                    // in this request, before View(), for those values to reach the page.
                    GetEmployeeCountBySITEID(SiteID);
                    // The site list is keyed by the manager's user ID, while the counts and
                    // employees here use the session site ID.
                    ViewBag.SitedeptList = BindSiteDetailsByID(UserId);
                    ViewBag.Emplist = ViewEmployeeByManger(SiteID);
                    return View();
                }                

                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }

            }  
            else { return RedirectToAction("LogIn", "UserLogin"); 
            }
    }
        
/// <summary>
/// Loads every employee row that SP_ViewEmpDetailsManager returns for SiteId and maps each row to
/// an EmployeeModel. Because there is no try block, a failed query or conversion propagates to the
/// calling action.
/// </summary>
public List<EmployeeModel> ViewEmployeeByManger(int SiteId)
        {
            List<EmployeeModel> EmpList = new List<EmployeeModel>();
            using (SqlConnection sqlCon = new SqlConnection(strconnect))
            {
                SqlCommand sqlCmd = new SqlCommand("SP_ViewEmpDetailsManager", sqlCon);
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Parameters.AddWithValue("@SiteID", SiteId);
                SqlDataAdapter sqlda = new SqlDataAdapter(sqlCmd);
                DataTable dt = new DataTable();
                sqlCon.Open();
                // Fill buffers the whole result into the DataTable, which is why the rows can
                // still be mapped after the connection is closed on the next line.
                sqlda.Fill(dt);
                sqlCon.Close();
                foreach (DataRow dr in dt.Rows)
                {
                    // Convert.ToString turns a DBNull column into an empty string. The Int32,
                    // DateTime and Boolean conversions throw on DBNull, so User_ID, Birth_Date and
                    // Status must hold values. Column names such as Mobil_No are read exactly as
                    // the procedure returns them.
                    EmpList.Add(new EmployeeModel
                    {
                        User_ID = Convert.ToInt32(dr["User_ID"]),
                        User_Name = Convert.ToString(dr["User_Name"]),
                        Mobile_No = Convert.ToString(dr["Mobil_No"]),
                        Email_Id = Convert.ToString(dr["Email_ID"]),
                        Document = Convert.ToString(dr["VerifyDocument"]),
                        Gender = Convert.ToString(dr["Gender"]),
                        Address = Convert.ToString(dr["Address"]),
                        Description = Convert.ToString(dr["Description"]),
                        EmpSiteName = Convert.ToString(dr["Site_Name"]),
                        Designation = Convert.ToString(dr["User_Type"]),
                        DOB = Convert.ToDateTime(dr["Birth_Date"]),
                        Emp_Birth_Date = Convert.ToString(dr["Birth_Date"]),
                        Status1 = Convert.ToBoolean(dr["Status"]),
                        Status = Convert.ToString(dr["Status"])
                    });
                }
                sqlCon.Close();
            }
            return EmpList;
        }
       
        /// <summary>
        /// Returns the sites linked to UserID, each as an EmployeeModel carrying only EmpSiteID and
        /// EmpSiteName as strings. The list serves both as dropdown data and as the access list for
        /// the site checks. A user with no sites gets an empty list, so every Exists check on it
        /// fails.
        /// </summary>
        public List<EmployeeModel> BindSiteDetailsByID(int UserID)
        {
            using (SqlConnection Con = new SqlConnection(strconnect))
            {
                List<EmployeeModel> model = new List<EmployeeModel>();
                SqlCommand cmd = new SqlCommand("SP_GetSiteNameByUserID", Con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@UserID ", UserID);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                Con.Open();
                da.Fill(dt);
                // Each result row becomes one entry, in the order the procedure returns them.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    EmployeeModel model1 = new EmployeeModel
                    {
                        EmpSiteID = dt.Rows[i]["Site_ID"].ToString(),
                        EmpSiteName = dt.Rows[i]["Site_Name"].ToString()
                    };
                    model.Add( model1); 
                }
                Con.Close();
                return model;
            }
        }

        /// <summary>
        /// Returns the employee partial for a site picked by a Manager. Non-managers, a request
        /// that passes no session check, and a site not in the manager's list all get the
        /// ViewEmployeeManager partial instead.
        /// </summary>
        public PartialViewResult GetRecord(int SiteID1)
        {
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();

                    // The site list is fetched once here and used twice: for the ownership check
                    // and as the dropdown data.
                    List<EmployeeModel> managerSites = BindSiteDetailsByID(UserId);
                    string requestedSiteId = Convert.ToString(SiteID1);
                    if (!managerSites.Exists(s => s.EmpSiteID == requestedSiteId))
                    {
                        return PartialView("ViewEmployeeManager");
                    }

                    // The requested site is stored in the SearchReacords field before the view
                    // data is built.
                    SearchReacords = Convert.ToInt32(SiteID1);
                    // Unlike ViewEmployeeManager, the counts and employee rows here use the
                    // requested site rather than the session site.
                    GetEmployeeCountBySITEID(SiteID1);
                    ViewBag.SitedeptList = managerSites;
                    ViewBag.Emplist = ViewEmployeeByManger1(SiteID1);
                    return PartialView("_GetRecordPartial");
                }
                else
                {
                    return PartialView("ViewEmployeeManager");
                }
            }   
            else
            {
                return PartialView("ViewEmployeeManager");

            }
        }

        /// <summary>
        /// Runs the same procedure and column mapping as ViewEmployeeByManger and is the loader
        /// GetRecord uses. The same DBNull rules apply to User_ID, Birth_Date and Status.
        /// </summary>
        public List<EmployeeModel> ViewEmployeeByManger1(int SiteId)
        {
            List<EmployeeModel> EmpList = new List<EmployeeModel>();
            using (SqlConnection sqlCon = new SqlConnection(strconnect))
            {
                SqlCommand sqlCmd = new SqlCommand("SP_ViewEmpDetailsManager", sqlCon);
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Parameters.AddWithValue("@SiteID", SiteId);
                SqlDataAdapter sqlda = new SqlDataAdapter(sqlCmd);
                DataTable dt = new DataTable();
                sqlCon.Open();
                sqlda.Fill(dt);
                sqlCon.Close();
                foreach (DataRow dr in dt.Rows)
                {
                    EmpList.Add(new EmployeeModel
                    {
                        User_ID = Convert.ToInt32(dr["User_ID"]),
                        User_Name = Convert.ToString(dr["User_Name"]),
                        Mobile_No = Convert.ToString(dr["Mobil_No"]),
                        Email_Id = Convert.ToString(dr["Email_ID"]),
                        Document = Convert.ToString(dr["VerifyDocument"]),
                        Gender = Convert.ToString(dr["Gender"]),
                        Address = Convert.ToString(dr["Address"]),
                        Description = Convert.ToString(dr["Description"]),
                        EmpSiteName = Convert.ToString(dr["Site_Name"]),
                        Designation = Convert.ToString(dr["User_Type"]),
                        DOB = Convert.ToDateTime(dr["Birth_Date"]),
                        Emp_Birth_Date = Convert.ToString(dr["Birth_Date"]),
                        Status1 = Convert.ToBoolean(dr["Status"]),
                        Status = Convert.ToString(dr["Status"])
                    });
                }
                sqlCon.Close();
            }
            return EmpList;
        }
        
        /// <summary>
        /// Runs three count procedures for one site and stores the TotalCount column of each first
        /// row in ViewBag.Total, ViewBag.TotalActive and ViewBag.TotalInActive. A procedure that
        /// returns no rows leaves its ViewBag entry unset.
        /// </summary>
        public void GetEmployeeCountBySITEID(int SiteID1)
        {

            try
            {
                using (SqlConnection Con = new SqlConnection(strconnect))
                {
                    // All three commands share one connection object, and each result is buffered
                    // into its own DataTable.
                    SqlCommand TotalComCmd = new SqlCommand("SP_GetTotalCountBySiteID", Con);
                    TotalComCmd.CommandType = CommandType.StoredProcedure;
                    TotalComCmd.Parameters.AddWithValue("@SiteID", SiteID1);
                    SqlDataAdapter TotalSda = new SqlDataAdapter(TotalComCmd);
                    DataTable dt1 = new DataTable();
                    TotalSda.Fill(dt1);
                    Con.Open();
                    if (dt1.Rows.Count > 0)
                    {
                        // Only the first row is read, and the value is kept as a string for
                        // display.
                        ViewBag.Total = dt1.Rows[0]["TotalCount"].ToString();
                    }
                    Con.Close();
                    // The active count is queried separately, with the same @SiteID parameter as
                    // the total.
                    SqlCommand ActiveComCmd = new SqlCommand("SP_GetActiveCountBySiteID", Con);
                    ActiveComCmd.CommandType = CommandType.StoredProcedure;
                    ActiveComCmd.Parameters.AddWithValue("@SiteID", SiteID1);
                    SqlDataAdapter Activeda = new SqlDataAdapter(ActiveComCmd);
                    DataTable dt = new DataTable();
                    Activeda.Fill(dt);
                    Con.Open();
                    if (dt.Rows.Count > 0)
                    {
                        ViewBag.TotalActive = dt.Rows[0]["TotalCount"].ToString();
                    }
                    Con.Close();
                    // The inactive count is the third query and follows the same pattern.
                    SqlCommand InActiveComCmd = new SqlCommand("SP_GetInActiveCountBySiteID", Con);
                    InActiveComCmd.CommandType = CommandType.StoredProcedure;
                    InActiveComCmd.Parameters.AddWithValue("@SiteID", SiteID1);
                    SqlDataAdapter InActiveda = new SqlDataAdapter(InActiveComCmd);
                    DataTable dt2 = new DataTable();
                    InActiveda.Fill(dt2);
                    Con.Open();
                    if (dt2.Rows.Count > 0)
                    {
                        ViewBag.TotalInActive = dt2.Rows[0]["TotalCount"].ToString();
                    }
                    Con.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed here. The calling action still renders with
                // whatever counts were set before the failure, and any count not yet set stays
                // missing.
                UserName = Session["UserName"].ToString();
                String Err = ex.Message;
                System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace(ex, true);
                string File = trace.GetFrame(trace.FrameCount - 1).GetFileName();
                string Ss = trace.GetFrame(trace.FrameCount - 1).GetMethod().ToString();
                int Line = trace.GetFrame(trace.FrameCount - 1).GetFileLineNumber();
                String ExceptionType = ex.GetType().Name;
                ErrorController objerror = new ErrorController();
                ErrorModel objerrorModel = new ErrorModel();
                objerrorModel.ErrorLine = Line;
                objerrorModel.ErrorMessage = Err;
                objerrorModel.ErrorMethodEvent = Ss;
                objerrorModel.ErrorPath = File;
                objerrorModel.ErrorType = ExceptionType;
                objerrorModel.ErrUserName = UserName;
                objerror.AddError(objerrorModel);
            }
        }        
    }
}
