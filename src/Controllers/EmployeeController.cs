/*
 * Serves the employee pages behind a session-based role check: actions copy the logged-in user's
 * name, id, site and role from Session into fields, and most send unrecognised roles to
 * UserLogin/LogIn. Adding an employee is a GET that shows the form and a POST that validates the
 * model, calls SP_SaveEmpDetails and turns the number it returns into a ViewBag.Message. The
 * listing action either loads the rows of SP_ViewEmpDetails plus total, active and inactive counts
 * for an Admin, or passes the session SiteID to site-scoped helpers for a Supervisor. Exceptions
 * in the save and count paths are recorded through ErrorController.AddError instead of reaching
 * the user.
 */
using ParkingSystem.Models;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web.Mvc;

namespace ParkingSystem.Controllers
{
    public partial class EmployeeController : Controller
    {
        #region Variable Declaration
        /// <summary>
        /// Command and reader used by each save branch of the POST AddEmployee; each branch assigns
        /// them fresh before use.
        /// </summary>
        SqlCommand DeviceCommand;
        SqlDataReader dr;
        /// <summary>
        /// Result is the parsed number returned by SP_SaveEmpDetails, and result (below) holds its
        /// raw text before parsing.
        /// </summary>
        private int Result = 0;
        private int iter;
        /// <summary>
        /// UserId, SiteID, UserName, SiteName and Designation1 copy the logged-in user's session
        /// values and are set again at the start of each action. MVC creates a new controller for
        /// each request by default, so these fields do not carry values from one request to the
        /// next.
        /// </summary>
        private int UserId;
        private int SiteID;
        private  int SearchReacords;
        private string result;
        private string UserName = null;
        private string SiteName = null;
        private string Designation1 = null;
        private string UserEmpName = null;
        private string Password;
        private string EmailID;
        private string Designation;
        private string DevEmail = null;
        private string DevPassword = null;
        private string DevPort = null;
        private string DevHost = null;

        #endregion

        // GET: Employee
        public ActionResult Index()
        {
            if ((Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null))
            {
                UserName = Session["UserName"].ToString();
                // Convert.ToInt32 turns a missing UserID or SiteID entry into 0, while ToString on
                // a missing entry throws.
                UserId = Convert.ToInt32(Session["UserID"]);
                SiteID = Convert.ToInt32(Session["SiteID"]);
                SiteName = Session["SiteName"].ToString();
                Designation1 = Session["Designation"].ToString();
                return View();
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }

        // GET: Employee
        public ActionResult AddEmployee()
        {
            if ((Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null))
            {
                // Admin, Manager and Supervisor each get the blank form with their session values
                // loaded; any other role goes to the login page.
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();
                    return View();
                }
                else if (Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();
                    return View();
                }
                else if (Session["Designation"].ToString() == "Supervisor")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();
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

        // Employee Details save in table
        [HttpPost]
        public ActionResult AddEmployee(EmployeeModel Employee)
        {
            // A missing role redirects before the try, so the catch block below is never reached
            // without a session role.
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {
                // Only these three roles may post the form; any other role is redirected without
                // saving.
                if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager" || Session["Designation"].ToString() == "Supervisor")
                {
                    // When model validation fails, nothing is saved and the form is returned so
                    // the validation messages show against the posted values.
                    if (ModelState.IsValid)
                    {
                        // The placeholder text "Select Designation" counts as no choice: no save
                        // runs and the form returns with a prompt.
                        if (Employee.Designation == "Select Designation")
                        {
                            ViewBag.Message = "Please Select User Designation";
                        }
                        else
                        {
                            // Each allowed role runs the same save; the caller's own session name,
                            // site and role are sent as the record's creator fields.
                            if (Session["Designation"].ToString() == "Admin")
                            {
                                UserId = Convert.ToInt32(Session["UserID"]);
                                UserName = Session["UserName"].ToString();
                                SiteName = Session["SiteName"].ToString();
                                Designation1 = Session["Designation"].ToString();

                                //adding-employee-details-to-database
                                using (DeviceCon = new SqlConnection(strconnect))
                                {
                                    // The command names a stored procedure rather than SQL text,
                                    // so CommandType must be StoredProcedure, or the name would be
                                    // run as a plain statement.
                                    DeviceCommand = new SqlCommand("SP_SaveEmpDetails", DeviceCon);
                                    DeviceCommand.Connection = DeviceCon;
                                    DeviceCommand.CommandType = CommandType.StoredProcedure;
                                    DeviceCommand.Parameters.AddWithValue("@UserName", Employee.User_Name);
                                    DeviceCommand.Parameters.AddWithValue("@EmailID", Employee.Email_Id);
                                    DeviceCommand.Parameters.AddWithValue("@MobilNo", Employee.Mobile_No);
                                    // Document goes to @VerifyDov and the new employee's chosen
                                    // role goes to @UserType, while @Designation below carries the
                                    // creator's role.
                                    DeviceCommand.Parameters.AddWithValue("@VerifyDov", Employee.Document);
                                    DeviceCommand.Parameters.AddWithValue("@UserType", Employee.Designation);
                                    DeviceCommand.Parameters.AddWithValue("@BirthDate", Employee.Emp_Birth_Date);
                                    DeviceCommand.Parameters.AddWithValue("@Gender", Employee.Gender);
                                    DeviceCommand.Parameters.AddWithValue("@Address", Employee.Address);
                                    DeviceCommand.Parameters.AddWithValue("@Description", Employee.Description);
                                    DeviceCommand.Parameters.AddWithValue("@CreatedBy", UserName);
                                    DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                                    DeviceCommand.Parameters.AddWithValue("@Designation", Designation1);
                                    // The connection is opened only after every parameter is
                                    // added; ExecuteReader needs an open connection.
                                    DeviceCon.Open();
                                    dr = DeviceCommand.ExecuteReader();
                                    while (dr.Read())
                                    {
                                        // Only the last row's first column survives the loop; a
                                        // single returned row holding 1 leaves result as "1", and
                                        // one holding 0 leaves "0".
                                        result = dr[0].ToString();
                                    }
                                    // int.Parse throws on non-numeric text, and on null when no
                                    // row was read into result; either exception goes to the catch
                                    // block, which records it and shows the form.
                                    Result = int.Parse(result);

                                    // A positive number counts as saved: the message is set, and
                                    // ModelState.Clear drops the posted values so the returned
                                    // form renders empty. Zero or less keeps the entered values
                                    // and reports that the details already exist.
                                    if (Result > 0)
                                    {
                                        ViewBag.Message = "User Details Save Successfully";
                                        ModelState.Clear();
                                    }
                                    else
                                    {
                                        ViewBag.Message = "User Details Details already Available";
                                    }
                                    DeviceCon.Close();
                                }

                            }
                            else if (Session["Designation"].ToString() == "Manager")
                            {
                                // Same save as the Admin branch; only the session values sent as
                                // creator fields differ by user.
                                UserId = Convert.ToInt32(Session["UserID"]);
                                UserName = Session["UserName"].ToString();
                                SiteName = Session["SiteName"].ToString();
                                Designation1 = Session["Designation"].ToString();

                                //adding-employee-details-to-database
                                using (DeviceCon = new SqlConnection(strconnect))
                                {
                                    DeviceCommand = new SqlCommand("SP_SaveEmpDetails", DeviceCon);
                                    DeviceCommand.Connection = DeviceCon;
                                    DeviceCommand.CommandType = CommandType.StoredProcedure;
                                    DeviceCommand.Parameters.AddWithValue("@UserName", Employee.User_Name);
                                    DeviceCommand.Parameters.AddWithValue("@EmailID", Employee.Email_Id);
                                    DeviceCommand.Parameters.AddWithValue("@MobilNo", Employee.Mobile_No);
                                    DeviceCommand.Parameters.AddWithValue("@VerifyDov", Employee.Document);
                                    DeviceCommand.Parameters.AddWithValue("@UserType", Employee.Designation);
                                    DeviceCommand.Parameters.AddWithValue("@BirthDate", Employee.Emp_Birth_Date);
                                    DeviceCommand.Parameters.AddWithValue("@Gender", Employee.Gender);
                                    DeviceCommand.Parameters.AddWithValue("@Address", Employee.Address);
                                    DeviceCommand.Parameters.AddWithValue("@Description", Employee.Description);
                                    DeviceCommand.Parameters.AddWithValue("@CreatedBy", UserName);
                                    DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                                    DeviceCommand.Parameters.AddWithValue("@Designation", Designation1);
                                    DeviceCon.Open();
                                    dr = DeviceCommand.ExecuteReader();
                                    while (dr.Read())
                                    {
                                        result = dr[0].ToString();
                                    }
                                    Result = int.Parse(result);

                                    if (Result > 0)
                                    {
                                        ViewBag.Message = "User Details Save Successfully";
                                        ModelState.Clear();
                                    }
                                    else
                                    {
                                        ViewBag.Message = "User Details Details already Available";
                                    }
                                    DeviceCon.Close();
                                }
                            }
                            else if (Session["Designation"].ToString() == "Supervisor")
                            {
                                // Same save as the Admin branch, with the Supervisor's session
                                // values as creator fields.
                                UserId = Convert.ToInt32(Session["UserID"]);
                                UserName = Session["UserName"].ToString();
                                SiteName = Session["SiteName"].ToString();
                                Designation1 = Session["Designation"].ToString();

                                //adding-employee-details-to-database
                                using (DeviceCon = new SqlConnection(strconnect))
                                {
                                    DeviceCommand = new SqlCommand("SP_SaveEmpDetails", DeviceCon);
                                    DeviceCommand.Connection = DeviceCon;
                                    DeviceCommand.CommandType = CommandType.StoredProcedure;
                                    DeviceCommand.Parameters.AddWithValue("@UserName", Employee.User_Name);
                                    DeviceCommand.Parameters.AddWithValue("@EmailID", Employee.Email_Id);
                                    DeviceCommand.Parameters.AddWithValue("@MobilNo", Employee.Mobile_No);
                                    DeviceCommand.Parameters.AddWithValue("@VerifyDov", Employee.Document);
                                    DeviceCommand.Parameters.AddWithValue("@UserType", Employee.Designation);
                                    DeviceCommand.Parameters.AddWithValue("@BirthDate", Employee.Emp_Birth_Date);
                                    DeviceCommand.Parameters.AddWithValue("@Gender", Employee.Gender);
                                    DeviceCommand.Parameters.AddWithValue("@Address", Employee.Address);
                                    DeviceCommand.Parameters.AddWithValue("@Description", Employee.Description);
                                    DeviceCommand.Parameters.AddWithValue("@CreatedBy", UserName);
                                    DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                                    DeviceCommand.Parameters.AddWithValue("@Designation", Designation1);
                                    DeviceCon.Open();
                                    dr = DeviceCommand.ExecuteReader();
                                    while (dr.Read())
                                    {
                                        result = dr[0].ToString();
                                    }
                                    Result = int.Parse(result);

                                    if (Result > 0)
                                    {
                                        ViewBag.Message = "User Details Save Successfully";
                                        ModelState.Clear();
                                    }
                                    else
                                    {
                                        ViewBag.Message = "User Details Details already Available";
                                    }
                                    DeviceCon.Close();
                                }
                            }
                        }
                    }
                    // View is returned without a model, so the page shows ViewBag.Message and,
                    // unless ModelState was cleared, the posted values.
                    return View();
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
            catch (Exception ex)
            {
                // Records the failure under the logged-in user's name and returns the form.
                UserName = Session["UserName"].ToString();
                string errorMsg = ex.Message;
                // Passing true asks for file and line details, which exist only when debug symbols
                // are present; otherwise GetFileName returns null and GetFileLineNumber returns 0.
                StackTrace _st = new StackTrace(ex, true);
                // The last frame of an exception's trace is the method that caught it, this
                // action, rather than the deeper call that threw inside SqlClient or int.Parse.
                string errorpath = _st.GetFrame(_st.FrameCount - 1).GetFileName();
                string errormethod = _st.GetFrame(_st.FrameCount - 1).GetMethod().ToString();
                int errorLine = _st.GetFrame(_st.FrameCount - 1).GetFileLineNumber();
                string errorType = ex.GetType().Name;

                // ErrorController is created directly, outside the MVC request pipeline, and used
                // only for its AddError call.
                ErrorController _errorController = new ErrorController();
                ErrorModel _errModel = new ErrorModel();

                _errModel.ErrorLine = errorLine;
                _errModel.ErrorMessage = errorMsg;
                _errModel.ErrorMethodEvent = errormethod;
                _errModel.ErrorPath = errorpath;
                _errModel.ErrorType = errorType;
                _errModel.ErrUserName = UserName;
                _errorController.AddError(_errModel);

                // The form comes back with whatever ViewBag.Message was set before the failure, if
                // any.
                return View();
            }
        }

        //Clear textboxes code
        [HttpGet]
        public ActionResult Clear()
        {
            // Clearing goes back to the GET AddEmployee through a redirect, so the browser makes a
            // new request and the form shows without the previously posted values.
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            // All three allowed roles take the same path; any other role is sent to login.
            if (Session["Designation"].ToString() == "Admin")
            {
                ModelState.Clear();
                return RedirectToAction("AddEmployee");
            }
            else if (Session["Designation"].ToString() == "Manager")
            {
                ModelState.Clear();
                return RedirectToAction("AddEmployee");
            }
            else if (Session["Designation"].ToString() == "Supervisor")
            {
                ModelState.Clear();
                return RedirectToAction("AddEmployee");
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }

        // GET: Employee
        public ActionResult ViewEmployee()
        {
            // Lists employees for the logged-in user; the role decides whether all rows or only
            // one site's rows are shown.
            if ((Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null))
            {
                // Admin sees every row that SP_ViewEmpDetails returns, plus the global counts.
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();
                    ModelState.Clear();
                    // Fills ViewBag.Total, TotalActive and TotalInActive before the list loads; a
                    // failure in the counts is recorded and the list still renders.
                    GetEmployeeCount();
                    return View(ViewALLEmployee());
                }
                else if (Session["Designation"].ToString() == "Supervisor")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();
                    ModelState.Clear();
                    // Supervisor counts and rows both come from helpers that take the session
                    // SiteID, so a missing SiteID arrives as 0.
                    GetEmployeeCountBySITEID(SiteID);
                    return View(ViewEmployeeByManger1(SiteID));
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

        //Display All Employee
        public System.Collections.Generic.List<EmployeeModel> ViewALLEmployee()
        {
            // Reads every row of SP_ViewEmpDetails into a list of EmployeeModel; there is no catch
            // here, so a database or conversion error goes up to ViewEmployee.
            System.Collections.Generic.List<EmployeeModel> EmpModelList = new System.Collections.Generic.List<EmployeeModel>();
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                SqlDataAdapter sda = new SqlDataAdapter("SP_ViewEmpDetails", con);
                sda.SelectCommand.CommandType = CommandType.StoredProcedure;
                DataTable dt = new DataTable();
                // The connection is opened by hand before Fill, so Fill leaves it open and the
                // explicit Close below is needed.
                con.Open();
                sda.Fill(dt);
                con.Close();
                // An empty result set yields an empty list rather than null.
                foreach (DataRow dr in dt.Rows)
                {
                    // Convert.ToString turns a NULL text column into an empty string, but a NULL
                    // in User_ID, Birth_Date or Status throws. Birth_Date and Status are each read
                    // twice, once typed for DOB and Status1 and once as text for Emp_Birth_Date
                    // and Status.
                    EmpModelList.Add(new EmployeeModel
                    {
                        User_ID = Convert.ToInt32(dr["User_ID"]),
                        User_Name = Convert.ToString(dr["User_Name"]),
                        Mobile_No = Convert.ToString(dr["Mobil_No"]),
                        Email_Id = Convert.ToString(dr["Email_ID"]),
                        Document = Convert.ToString(dr["VerifyDocument"]),
                        Gender = Convert.ToString(dr["Gender"]),
                        Address = Convert.ToString(dr["Address"]),
                        Description = Convert.ToString(dr["Description"]),
                        Designation = Convert.ToString(dr["User_Type"]),
                        DOB = Convert.ToDateTime(dr["Birth_Date"]),
                        Emp_Birth_Date = Convert.ToString(dr["Birth_Date"]),
                        Status1 = Convert.ToBoolean(dr["Status"]),
                        Status = Convert.ToString(dr["Status"])
                    });
                }
                con.Close();
            }
            return EmpModelList;

        }

        /// <summary>
        /// Loads three counts for the Admin listing into ViewBag, each from the first row's
        /// TotalCount column of its own stored procedure. A procedure that returns no rows leaves
        /// its ViewBag entry unset. An exception stops the remaining counts, is recorded under the
        /// session user name and is not rethrown, so the caller carries on.
        /// </summary>
        public void GetEmployeeCount()
        {
            try
            {
                using (SqlConnection con = new SqlConnection(strconnect))
                {
                    // One connection object serves all three adapters in turn.
                    SqlDataAdapter sda = new SqlDataAdapter("SP_GetTotalEmpCount", con);
                    sda.SelectCommand.CommandType = CommandType.StoredProcedure;
                    DataTable dt = new DataTable();
                    // Fill opens a closed connection itself and closes it again once the rows are
                    // read.
                    sda.Fill(dt);
                    con.Open();

                    if (dt.Rows.Count > 0)
                    {
                        // Only the first row is read; for example, a procedure that returns a
                        // single row with TotalCount 42 sets ViewBag.Total to "42".
                        ViewBag.Total = dt.Rows[0]["TotalCount"].ToString();
                    }
                    con.Close();

                    // Active count, read the same way into ViewBag.TotalActive.
                    SqlDataAdapter sda1 = new SqlDataAdapter("SP_GetActiveEmpCount", con);
                    sda1.SelectCommand.CommandType = CommandType.StoredProcedure;
                    DataTable dt1 = new DataTable();
                    sda1.Fill(dt1);
                    con.Open();

                    if (dt1.Rows.Count > 0)
                    {
                        ViewBag.TotalActive = dt1.Rows[0]["TotalCount"].ToString();
                    }
                    con.Close();

                    // Inactive count, read the same way into ViewBag.TotalInActive.
                    SqlDataAdapter sda2 = new SqlDataAdapter("SP_GetInActiveEmpCount", con);
                    sda2.SelectCommand.CommandType = CommandType.StoredProcedure;
                    DataTable dt2 = new DataTable();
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
                // Same error recording as in the POST AddEmployee; the last stack frame here
                // points at GetEmployeeCount itself.
                UserName = Session["UserName"].ToString();
                string errorMsg = ex.Message;
                StackTrace _st = new StackTrace(ex, true);
                string errorpath = _st.GetFrame(_st.FrameCount - 1).GetFileName();
                string errormethod = _st.GetFrame(_st.FrameCount - 1).GetMethod().ToString();
                int errorLine = _st.GetFrame(_st.FrameCount - 1).GetFileLineNumber();
                string errorType = ex.GetType().Name;

                ErrorController _errorController = new ErrorController();
                ErrorModel _errModel = new ErrorModel();

                _errModel.ErrorLine = errorLine;
                _errModel.ErrorMessage = errorMsg;
                _errModel.ErrorMethodEvent = errormethod;
                _errModel.ErrorPath = errorpath;
                _errModel.ErrorType = errorType;
                _errModel.ErrUserName = UserName;
                _errorController.AddError(_errModel);
            }
        }
    }
}
