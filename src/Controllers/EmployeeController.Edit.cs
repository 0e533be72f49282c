/*
 * Loads one employee record for editing and saves the edited fields back, both through stored
 * procedures, and chooses what happens from the role string held in session. The GET EditEmployee
 * copies session values into shared controller members, fills a DataTable from
 * SP_GetEmpDetailsById and maps its first row into an EmployeeModel for the view. The POST
 * EditEmployee sends the posted model, together with the caller's name, site name and role, to
 * SP_UpdateEmpDetails and redirects to a list action on its success branch. Both actions record
 * any exception through ErrorController.AddError and then return the default view. ClearEdit only
 * picks a list action by role.
 */
using ApiDbProcessor.Common;
using ParkingSystem.Models;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Mvc;
using System.Diagnostics;
namespace ParkingSystem.Controllers
{
    public partial class EmployeeController : Controller
    {
        /// <summary>
        /// GET handler that prepares the edit form for the employee whose key is id. The Admin,
        /// Manager and Supervisor branches run the same steps and differ only in line layout. Any
        /// other role, or a session with none of the keys set, is sent to UserLogin/LogIn.
        /// </summary>
        public ActionResult EditEmployee(int id)
        {
            try
            {
                // The block is entered when at least one of the five session keys is non-null;
                // only when all five are null does the else branch redirect to login.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    // Role matching is an exact, case-sensitive string compare, so "admin" falls
                    // through to the final else and redirects to login.
                    if (Session["Designation"].ToString() == "Admin")
                    {
                        // These assignments write to controller members rather than locals, so
                        // later code in the same controller instance sees the caller's name, id,
                        // site and role from this request.
                        UserName = Session["UserName"].ToString();
                        // Convert.ToInt32 turns a null session value into 0; a value that is not
                        // numeric text throws and lands in the catch block.
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation1 = Session["Designation"].ToString();
                        // Created before the query so that a lookup with no matching row still
                        // yields a model, with every property at its default, for the view.
                        EmployeeModel Emp = new EmployeeModel();
                        using (SqlConnection connection = new SqlConnection(strconnect))
                        {
                            // The stored procedure is called by name with
                            // CommandType.StoredProcedure; its single input is @User_ID, set from
                            // the route id.
                            SqlCommand cmd = new SqlCommand("SP_GetEmpDetailsById", connection);
                            cmd.CommandType = CommandType.StoredProcedure;
                            SqlDataAdapter da = new SqlDataAdapter(cmd);
                            cmd.Parameters.AddWithValue("@User_ID", id);
                            DataTable dt1 = new DataTable();
                            // SqlDataAdapter.Fill opens the closed connection for the query and
                            // closes it again, so the result does not depend on the Open call that
                            // follows.
                            da.Fill(dt1);
                            connection.Open();
                            // Only the first row is read; extra rows are ignored. Example: id 42
                            // with one match fills every field, while an id with no match leaves
                            // Emp empty and the form still renders.
                            if (dt1.Rows.Count > 0)
                            {
                                // Each cell is converted with ToString, so a DBNull cell becomes
                                // an empty string instead of throwing. Column names must match the
                                // procedure's result set exactly, including the spelling Mobil_No
                                // on the mobile column.
                                Emp.User_Name = dt1.Rows[0]["User_Name"].ToString();
                                Emp.Email_Id = dt1.Rows[0]["Email_ID"].ToString();
                                Emp.Mobile_No = dt1.Rows[0]["Mobil_No"].ToString();
                                Emp.Document = dt1.Rows[0]["VerifyDocument"].ToString();
                                // The role column User_Type is copied into Designation, the same
                                // property the POST handler reads back into @UserType.
                                Emp.Designation = dt1.Rows[0]["User_Type"].ToString();
                                Emp.Gender = dt1.Rows[0]["Gender"].ToString();
                                Emp.Address = dt1.Rows[0]["Address"].ToString();
                                Emp.Description = dt1.Rows[0]["Description"].ToString();
                                Emp.Status = dt1.Rows[0]["Status"].ToString();
                                // The birth date is kept as text in whatever form ToString gives
                                // for the column's value, and the POST handler sends that text
                                // back unchanged.
                                Emp.Emp_Birth_Date = dt1.Rows[0]["Birth_Date"].ToString();
                            }
                            connection.Close();
                        }

                        // The view receives the populated, or empty, model; no ViewBag data is set
                        // on this path.
                        return View(Emp);
                    }
                    else if ((Session["Designation"].ToString() == "Manager"))
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        // Same session copy as in the Admin branch.
                        SiteName = Session["SiteName"].ToString(); SiteName = Session["SiteName"].ToString(); Designation1 = Session["Designation"].ToString();
                        EmployeeModel Emp = new EmployeeModel();
                        using (SqlConnection connection = new SqlConnection(strconnect))
                        {
                            SqlCommand cmd = new SqlCommand("SP_GetEmpDetailsById", connection);
                            cmd.CommandType = CommandType.StoredProcedure;
                            SqlDataAdapter da = new SqlDataAdapter(cmd);
                            cmd.Parameters.AddWithValue("@User_ID", id);
                            DataTable dt1 = new DataTable();
                            da.Fill(dt1);
                            connection.Open();
                            if (dt1.Rows.Count > 0)
                            {
                                Emp.User_Name = dt1.Rows[0]["User_Name"].ToString();
                                Emp.Email_Id = dt1.Rows[0]["Email_ID"].ToString();
                                Emp.Mobile_No = dt1.Rows[0]["Mobil_No"].ToString();
                                Emp.Document = dt1.Rows[0]["VerifyDocument"].ToString();
                                Emp.Designation = dt1.Rows[0]["User_Type"].ToString();
                                Emp.Gender = dt1.Rows[0]["Gender"].ToString();
                                Emp.Address = dt1.Rows[0]["Address"].ToString();
                                Emp.Description = dt1.Rows[0]["Description"].ToString();
                                Emp.Status = dt1.Rows[0]["Status"].ToString();
                                Emp.Emp_Birth_Date = dt1.Rows[0]["Birth_Date"].ToString();
                            }
                            connection.Close();
                        }

                        return View(Emp);
                    }
                    else if ((Session["Designation"].ToString() == "Supervisor"))
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation1 = Session["Designation"].ToString();
                        EmployeeModel Emp = new EmployeeModel();
                        using (SqlConnection connection = new SqlConnection(strconnect))
                        {
                            SqlCommand cmd = new SqlCommand("SP_GetEmpDetailsById", connection);
                            cmd.CommandType = CommandType.StoredProcedure;
                            SqlDataAdapter da = new SqlDataAdapter(cmd);
                            cmd.Parameters.AddWithValue("@User_ID", id);
                            DataTable dt1 = new DataTable();
                            da.Fill(dt1);
                            connection.Open();
                            if (dt1.Rows.Count > 0)
                            {
                                Emp.User_Name = dt1.Rows[0]["User_Name"].ToString();
                                Emp.Email_Id = dt1.Rows[0]["Email_ID"].ToString();
                                Emp.Mobile_No = dt1.Rows[0]["Mobil_No"].ToString();
                                Emp.Document = dt1.Rows[0]["VerifyDocument"].ToString();
                                Emp.Designation = dt1.Rows[0]["User_Type"].ToString();
                                Emp.Gender = dt1.Rows[0]["Gender"].ToString();
                                Emp.Address = dt1.Rows[0]["Address"].ToString();
                                Emp.Description = dt1.Rows[0]["Description"].ToString();
                                Emp.Status = dt1.Rows[0]["Status"].ToString();
                                Emp.Emp_Birth_Date = dt1.Rows[0]["Birth_Date"].ToString();
                            }
                            connection.Close();
                        }

                        // Same model-building and view return as the Admin and Manager branches.
                        return View(Emp);
                    }
                    else
                    {
                        // A session that has a Designation other than the three recognised roles
                        // ends here.
                        return RedirectToAction("LogIn", "UserLogin");
                    }

                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
            catch (Exception e)
            {
                // Reads the user name again so the error record is tagged with the session user.
                UserName = Session["UserName"].ToString();
                // Builds a StackTrace with file info for the caught exception and reads its last
                // frame, the outermost one in the trace, which is the frame of this action. File
                // name and line come from debug symbols; without them the path is null and the
                // line is 0.
                var strErrorMessage = e.Message; var stackTrace = new StackTrace(e, true); var FilePath = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetFileName(); var MethodName = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetMethod().ToString(); int LineNo = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetFileLineNumber(); var ex = e.GetType().Name;
                // A new ErrorController is created directly only to call AddError; it is not the
                // controller serving this request.
                ErrorController Err = new ErrorController(); ErrorModel ErrSave = new ErrorModel();
                ErrSave.ErrorLine = LineNo; ErrSave.ErrorMessage = strErrorMessage; ErrSave.ErrorMethodEvent = MethodName; ErrSave.ErrorPath = FilePath; ErrSave.ErrorType = ex;
                ErrSave.ErrUserName = UserName;
                Err.AddError(ErrSave);
                // Returns the default view with no model after logging, so the page renders
                // without employee data.
                return View();
            }
        }

        /// <summary>
        /// POST handler that saves the edit form. The Admin and Supervisor branches redirect to
        /// ViewEmployee on success and the Manager branch to ViewEmployeeManager; otherwise all
        /// three run the same steps.
        /// </summary>
        [HttpPost]
        public ActionResult EditEmployee(int id, EmployeeModel Employee)
        {
            // Guards the ToString calls below; without a Designation in session the user goes
            // straight to login.
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    // When model validation fails, no database call is made and the method falls
                    // to View(), so the form comes back with its validation errors.
                    if (ModelState.IsValid)
                    {
                        // The posted Designation is compared with the literal "Select
                        // Designation"; on a match the update is skipped and only the prompt
                        // message is set.
                        if (Employee.Designation == "Select Designation")
                        {
                            ViewBag.Message = ("Please Select User Designation");
                        }
                        else
                        {
                            // SiteID is not refreshed here, unlike in the GET handler, because the
                            // update parameters do not use it.
                            UserName = Session["UserName"].ToString();
                            UserId = Convert.ToInt32(Session["UserID"]);
                            SiteName = Session["SiteName"].ToString();
                            Designation1 = Session["Designation"].ToString();

                            // The using block disposes the connection on every exit, including the
                            // early redirect return and any exception.
                            using (SqlConnection connection = new SqlConnection(strconnect))
                            {
                                SqlCommand cmd = new SqlCommand("SP_UpdateEmpDetails", connection);
                                cmd.Connection = connection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                // @User_ID comes from the route id rather than from the posted
                                // model, so the id in the URL decides which record is updated.
                                cmd.Parameters.AddWithValue("@User_ID", id);
                                cmd.Parameters.AddWithValue("@UserName", Employee.User_Name);
                                cmd.Parameters.AddWithValue("@EmailID", Employee.Email_Id);
                                cmd.Parameters.AddWithValue("@Address", Employee.Address);
                                cmd.Parameters.AddWithValue("@Description", Employee.Description);
                                cmd.Parameters.AddWithValue("@MobilNo", Employee.Mobile_No);
                                cmd.Parameters.AddWithValue("@VerifyDov", Employee.Document);
                                cmd.Parameters.AddWithValue("@UserType", Employee.Designation);
                                cmd.Parameters.AddWithValue("@Gender", Employee.Gender);
                                cmd.Parameters.AddWithValue("@BirthDate", Employee.Emp_Birth_Date);
                                cmd.Parameters.AddWithValue("@status", Employee.Status);
                                // The last three parameters describe the caller, not the edited
                                // employee: the session user name, site name and role.
                                cmd.Parameters.AddWithValue("@updateby", UserName);
                                cmd.Parameters.AddWithValue("@SSitename", SiteName);
                                cmd.Parameters.AddWithValue("@Designation", Designation1);
                                connection.Open();
                                // The redirect happens only when ExecuteNonQuery returns a
                                // negative count; a count of zero or more sets the failure message
                                // and the method continues to View().
                                if (cmd.ExecuteNonQuery() < 0)
                                {
                                    ViewBag.Message = ("User Details Update Successfully");
                                    // A redirect starts a new request, so the ViewBag message set
                                    // just above is not carried to ViewEmployee.
                                    return RedirectToAction("ViewEmployee");
                                }
                                else
                                {
                                    ViewBag.Message = ("User Details Not Update Successfully");
                                }
                                connection.Close();
                            }
                        }
                    }

                    // Reached after a validation failure, the placeholder designation, or the
                    // failure branch. View() passes no model, and the form's posted values stay
                    // available through ModelState.
                    return View();
                }
                else if ((Session["Designation"].ToString() == "Manager"))
                {
                    if (ModelState.IsValid)
                    {
                        if (Employee.Designation == "Select Designation")
                        {
                            ViewBag.Message = ("Please Select User Designation");
                        }
                        else
                        {
                            UserName = Session["UserName"].ToString();
                            UserId = Convert.ToInt32(Session["UserID"]);
                            SiteName = Session["SiteName"].ToString();
                            Designation1 = Session["Designation"].ToString();

                            using (SqlConnection connection = new SqlConnection(strconnect))
                            {
                                SqlCommand cmd = new SqlCommand("SP_UpdateEmpDetails", connection);
                                cmd.Connection = connection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.Parameters.AddWithValue("@User_ID", id);
                                cmd.Parameters.AddWithValue("@UserName", Employee.User_Name);
                                cmd.Parameters.AddWithValue("@EmailID", Employee.Email_Id);
                                cmd.Parameters.AddWithValue("@Address", Employee.Address);
                                cmd.Parameters.AddWithValue("@Description", Employee.Description);
                                cmd.Parameters.AddWithValue("@MobilNo", Employee.Mobile_No);
                                cmd.Parameters.AddWithValue("@VerifyDov", Employee.Document);
                                cmd.Parameters.AddWithValue("@UserType", Employee.Designation);
                                cmd.Parameters.AddWithValue("@Gender", Employee.Gender);
                                cmd.Parameters.AddWithValue("@BirthDate", Employee.Emp_Birth_Date);
                                cmd.Parameters.AddWithValue("@status", Employee.Status);
                                cmd.Parameters.AddWithValue("@updateby", UserName);
                                cmd.Parameters.AddWithValue("@SSitename", SiteName);
                                cmd.Parameters.AddWithValue("@Designation", Designation1);
                                connection.Open();
                                if (cmd.ExecuteNonQuery() < 0)
                                {
                                    ViewBag.Message = ("User Details Update Successfully");
                                    // The Manager branch differs from the other two only in
                                    // sending the user to ViewEmployeeManager.
                                    return RedirectToAction("ViewEmployeeManager");
                                }
                                else
                                {
                                    ViewBag.Message = ("User Details Not Update Successfully");
                                }
                                connection.Close();
                            }
                        }
                    }

                    return View();
                }
                else if ((Session["Designation"].ToString() == "Supervisor"))
                {
                    if (ModelState.IsValid)
                    {
                        if (Employee.Designation == "Select Designation")
                        {
                            ViewBag.Message = ("Please Select User Designation");
                        }
                        else
                        {
                            UserName = Session["UserName"].ToString();
                            UserId = Convert.ToInt32(Session["UserID"]);
                            SiteName = Session["SiteName"].ToString();
                            Designation1 = Session["Designation"].ToString();

                            using (SqlConnection connection = new SqlConnection(strconnect))
                            {
                                SqlCommand cmd = new SqlCommand("SP_UpdateEmpDetails", connection);
                                cmd.Connection = connection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.Parameters.AddWithValue("@User_ID", id);
                                cmd.Parameters.AddWithValue("@UserName", Employee.User_Name);
                                cmd.Parameters.AddWithValue("@EmailID", Employee.Email_Id);
                                cmd.Parameters.AddWithValue("@Address", Employee.Address);
                                cmd.Parameters.AddWithValue("@Description", Employee.Description);
                                cmd.Parameters.AddWithValue("@MobilNo", Employee.Mobile_No);
                                cmd.Parameters.AddWithValue("@VerifyDov", Employee.Document);
                                cmd.Parameters.AddWithValue("@UserType", Employee.Designation);
                                cmd.Parameters.AddWithValue("@Gender", Employee.Gender);
                                cmd.Parameters.AddWithValue("@BirthDate", Employee.Emp_Birth_Date);
                                cmd.Parameters.AddWithValue("@status", Employee.Status);
                                cmd.Parameters.AddWithValue("@updateby", UserName);
                                cmd.Parameters.AddWithValue("@SSitename", SiteName);
                                cmd.Parameters.AddWithValue("@Designation", Designation1);
                                connection.Open();
                                if (cmd.ExecuteNonQuery() < 0)
                                {
                                    ViewBag.Message = ("User Details Update Successfully");
                                    // The Supervisor branch redirects to ViewEmployee, as Admin
                                    // does.
                                    return RedirectToAction("ViewEmployee");
                                }
                                else
                                {
                                    ViewBag.Message = ("User Details Not Update Successfully");
                                }
                                connection.Close();
                            }
                        }
                    }

                    return View();
                }
                else
                {
                    // Roles other than Admin, Manager and Supervisor cannot save and are sent to
                    // login.
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
            catch (Exception e)
            {
                // Same error logging as in the GET handler; the logged frame is this POST action.
                UserName = Session["UserName"].ToString();
                var strErrorMessage = e.Message; var stackTrace = new StackTrace(e, true); var FilePath = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetFileName(); var MethodName = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetMethod().ToString(); int LineNo = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetFileLineNumber(); var ex = e.GetType().Name;
                ErrorController Err = new ErrorController(); ErrorModel ErrSave = new ErrorModel();
                ErrSave.ErrorLine = LineNo; ErrSave.ErrorMessage = strErrorMessage; ErrSave.ErrorMethodEvent = MethodName; ErrSave.ErrorPath = FilePath; ErrSave.ErrorType = ex;
                ErrSave.ErrUserName = UserName;
                Err.AddError(ErrSave);
                return View();
            }
        }
        /// <summary>
        /// Leaves the edit screen by sending the user to the list action for their role. Admin goes
        /// to ViewEmployee, while Manager and Supervisor both go to ViewEmployeeManager.
        /// </summary>
        public ActionResult ClearEdit()
        {
            // Same session guard as the POST handler, so the ToString calls below always have a
            // value to read.
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            if (Session["Designation"].ToString() == "Admin")
            {
                // Clears the validation state before redirecting to the list.
                ModelState.Clear();
                return RedirectToAction("ViewEmployee");
            }
            else if ((Session["Designation"].ToString() == "Manager"))
            {
                ModelState.Clear();
                return RedirectToAction("ViewEmployeeManager");
            }
            else if ((Session["Designation"].ToString() == "Supervisor"))
            {
                // Supervisor goes to the manager list here, although a successful save in the POST
                // handler sends Supervisor to ViewEmployee.
                ModelState.Clear();
                return RedirectToAction("ViewEmployeeManager");
            }
            else
            {
                // Any other role gets this action's own view instead of a redirect.
                return View();
            }         
        }       
    }
}
