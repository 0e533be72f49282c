/*
 * Handles assigning employees to sites and removing those assignments, using stored procedures.
 * AllocateEmpSite looks up the target employee, saves each selected site that CheckAlreadyAssigned
 * clears with a result of 1, and then emails the employee a new password with every site now
 * allocated to them. DeAssignEmployee delegates to DeAssignEmployeeAll, which removes one
 * user–site pair. Each action reads the caller from session into controller fields that later go
 * to the procedures as audit values; only Admin, Manager and Supervisor designations get through,
 * and anyone else is redirected to login. AllocateEmpSite and DeAssignEmployeeAll log exceptions
 * through ErrorController.AddError and return the default view.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data;
using System.Data.SqlClient;
using ParkingSystem.Models;
using System.Diagnostics;
using System.Net;
using System.Net.Mail;

namespace ParkingSystem.Controllers
{
    public partial class EmployeeController : Controller
    {
        /// <summary>
        /// Posted with the target employee's User_ID and the chosen site ids as strings in Name.
        /// Admin/Manager and Supervisor run the same steps; they differ only in the login link
        /// placed in the email.
        /// </summary>
        [HttpPost]
        public ActionResult AllocateEmpSite(int User_ID, string[] Name)
        {

            // The block is entered when at least one of the five session entries is present; when
            // all are missing the caller is sent to the login page.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                {
                    // These controller fields carry the caller's identity into the save procedure
                    // as @CreatedBy, @SSitename and @Designation, and UserName also goes into the
                    // error log.
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();
                    {
                        try
                        {
                            // When no site was ticked, only the message is set and control falls
                            // through to the same JSON result a successful save returns.
                            if (Name == null)
                            {
                                ViewBag.Message = "Please Select Checklist Site";
                            }
                            else
                            {
                                // Loads the target employee's name, email and user type for the
                                // mail. If no row comes back, UserEmpName, EmailID and Designation
                                // are left as they were, so the mail would go to whatever EmailID
                                // already held.
                                SqlConnection EmailConnection = new SqlConnection(strconnect);
                                SqlCommand cmdEmail = new SqlCommand("SP_ViewEmpNameByID", EmailConnection);
                                cmdEmail.CommandType = CommandType.StoredProcedure;
                                SqlDataAdapter emailda = new SqlDataAdapter(cmdEmail);
                                cmdEmail.Parameters.AddWithValue("@ID", User_ID);
                                DataTable emaildt = new DataTable();
                                EmailConnection.Open();
                                emailda.Fill(emaildt);
                                if (emaildt.Rows.Count > 0)
                                {
                                    UserEmpName = emaildt.Rows[0]["User_Name"].ToString();
                                    EmailID = emaildt.Rows[0]["Email_ID"].ToString();
                                    Designation = emaildt.Rows[0]["User_Type"].ToString();
                                }
                                EmailConnection.Close();
                                // Called before the mail is built, which reads DevEmail, DevHost,
                                // DevPassword and DevPort.
                                GETCredentials();
                                // One password is generated per request. The same value is passed
                                // to every site row saved below and is the one emailed, so a call
                                // that saves three sites stores one password, not three.
                                Password = RandomString(8);
                                bool saved = false;
                                // iter is a controller field, not a local. A non-numeric entry
                                // makes Convert.ToInt32 throw into the outer catch, and sites
                                // saved earlier in the loop stay saved because each save uses its
                                // own connection with no transaction. Example: Name = {"3","7"},
                                // CheckAlreadyAssigned returns 1 for 3 and some other value for 7,
                                // so only site 3 is saved and saved becomes true.
                                for (iter = 0; iter < Name.Count(); iter++)
                                {
                                    string getvalue_ = Name[iter];
                                    int getidvalue = Convert.ToInt32(getvalue_);
                                    int forloopcount = CheckAlreadyAssigned(User_ID, getidvalue);
                                    if (forloopcount == 1)
                                    {
                                        using (SqlConnection conn = new SqlConnection(strconnect))
                                        {
                                            // @SiteID gets the raw string from the form, not the
                                            // parsed integer. The audit parameters describe the
                                            // logged-in caller, not the employee being assigned.
                                            SqlCommand cmd = new SqlCommand("SP_SaveSiteAllocations", conn);
                                            cmd.Connection = conn;
                                            cmd.CommandType = CommandType.StoredProcedure;
                                            cmd.Parameters.AddWithValue("@Password", Password);
                                            cmd.Parameters.AddWithValue("@EmpUserID", User_ID);
                                            cmd.Parameters.AddWithValue("@SiteID", getvalue_);
                                            cmd.Parameters.AddWithValue("@CreatedBy", UserName);
                                            cmd.Parameters.AddWithValue("@SSitename", SiteName);
                                            cmd.Parameters.AddWithValue("@Designation", Designation1);

                                            conn.Open();
                                            int rc = cmd.ExecuteNonQuery();
                                            // Set once ExecuteNonQuery returns, whatever row count
                                            // rc holds. Any single successful save is enough to
                                            // trigger the email.
                                            saved = true;

                                            cmd.Dispose();

                                        }
                                    }
                                }
                                // The email goes out only when this request saved at least one
                                // site, so a submission where every site fails the
                                // CheckAlreadyAssigned test sends nothing.
                                if (saved && string.IsNullOrEmpty(Password) == false)
                                {
                                    using (SqlConnection myconnection1 = new SqlConnection(strconnect))
                                    {
                                        // Reads every site the procedure returns for the user, so
                                        // the table in the mail can include earlier allocations as
                                        // well as the ones saved just now.
                                        SqlCommand myCommand = new SqlCommand("SP_ViewEmpByIDAllocatedSite", myconnection1);
                                        myCommand.CommandType = CommandType.StoredProcedure;
                                        myCommand.Parameters.AddWithValue("@ID", User_ID);
                                        SqlDataAdapter adapter = new SqlDataAdapter(myCommand);
                                        DataTable dt = new DataTable();
                                        myconnection1.Open();
                                        adapter.Fill(dt);

                                        // Sent from the configured DevEmail account to the address
                                        // found in the employee lookup above.
                                        using (MailMessage mm = new MailMessage(DevEmail, EmailID))
                                        {
                                            mm.Subject = "Welcome ! Your LogIn ID And Password";

                                            // The body is one HTML string. It holds a greeting,
                                            // the designation, the login id (the employee's
                                            // email), the new password, then a table with one row
                                            // per site from dt.
                                            string body = "Hello Mr/Miss." + UserEmpName ?? "";
                                            body += "<br /><br />Your Designation is: " + Designation;
                                            body += "<br /><br />Your Login Id  is: " + EmailID;
                                            body += "<br /><br />Your Password is: " + Password + " ";
                                            body += "<br /><br />Your Allocated Sites given below";

                                            // Header row of the site table. Each row of dt adds
                                            // one table row with its Site_Name.
                                            body += " <table border=" + 1 + " cellpadding=" + 0 + " cellspacing=" + 0 + " width = " + 900 + "><tr bgcolor='#4da6ff'><td><b>Allocated Site Name</b></td></tr>";
                                            for (int i = 0; i < dt.Rows.Count; i++)
                                            {

                                                body += "<tr><td> " + dt.Rows[i]["Site_Name"] + "</td> </tr>";
                                            }
                                            body += "</table>";
                                            // The link is HTML-encoded before it goes into the
                                            // href attribute.
                                            string href = HttpUtility.HtmlEncode("https://parking-portal.example/UserLogIn/LogIn");
                                            body += "<html><body><br/><br/><a href=\"" + href + "\">Click here to login </a></body></html>";
                                            body += "<br /><br />Thanks";
                                            mm.Body = body;
                                            mm.IsBodyHtml = true;
                                            mm.Priority = MailPriority.Normal;
                                            // SMTP settings come from the Dev* values. A
                                            // non-numeric DevPort throws in Convert.ToInt32 and
                                            // lands in the outer catch after the allocations are
                                            // already saved.
                                            SmtpClient smtp = new SmtpClient();
                                            smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                                            smtp.Host = DevHost;
                                            NetworkCredential NetworkCred = new NetworkCredential(DevEmail, DevPassword);
                                            smtp.Credentials = NetworkCred;
                                            smtp.Port = Convert.ToInt32(DevPort);
                                            // A failed send is caught and ignored here, so the
                                            // saved allocations remain and the action still
                                            // returns the JSON result.
                                            try
                                            {
                                                smtp.Send(mm);

                                            }
                                            catch (Exception ex)
                                            {

                                            }
                                        }
                                        con.Close();
                                    }
                                }
                            }
                        }
                        catch (Exception EX)
                        {
                            // Frame 0 of the trace is where the exception was thrown, and the last
                            // frame is this action. So the logged file, method and line point to
                            // the statement in this method that led to the failure; file and line
                            // come back empty without debug symbols.
                            UserName = Session["UserName"].ToString();
                            string ErrMsg = EX.Message;
                            var st = new StackTrace(EX, true);
                            var LastFrame = st.GetFrame(st.FrameCount - 1);
                            string file = LastFrame.GetFileName();
                            string methodName = LastFrame.GetMethod().ToString();
                            int line = LastFrame.GetFileLineNumber();
                            string type = EX.GetType().Name;
                            ErrorController errorController = new ErrorController();
                            ErrorModel error = new ErrorModel();

                            error.ErrorLine = line;
                            error.ErrorMessage = ErrMsg;
                            error.ErrorMethodEvent = methodName;
                            error.ErrorPath = file;
                            error.ErrorType = type;
                            error.ErrUserName = UserName;
                            errorController.AddError(error);
                            // Returns the default view for this action instead of the JSON result.
                            return View();
                        }
                    }
                    // With the Controller.Json(object, string) overload, the second argument is
                    // the content type. The response is the JSON string "UserAllocationSite" sent
                    // with content type "Employee".
                    return Json("UserAllocationSite", "Employee");

                }
                else if (Session["Designation"].ToString() == "Supervisor")
                {
                    // Supervisor path, repeating the Admin/Manager steps one for one with the same
                    // procedures, password handling and mail.
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();
                    {
                        try
                        {
                            if (Name == null)
                            {
                                ViewBag.Message = "Please Select Checklist Site";
                            }
                            else
                            {
                                SqlConnection EmailConnection = new SqlConnection(strconnect);
                                SqlCommand cmdEmail = new SqlCommand("SP_ViewEmpNameByID", EmailConnection);
                                cmdEmail.CommandType = CommandType.StoredProcedure;
                                SqlDataAdapter emailda = new SqlDataAdapter(cmdEmail);
                                cmdEmail.Parameters.AddWithValue("@ID", User_ID);
                                DataTable emaildt = new DataTable();
                                EmailConnection.Open();
                                emailda.Fill(emaildt);
                                if (emaildt.Rows.Count > 0)
                                {
                                    UserEmpName = emaildt.Rows[0]["User_Name"].ToString();
                                    EmailID = emaildt.Rows[0]["Email_ID"].ToString();
                                    Designation = emaildt.Rows[0]["User_Type"].ToString();
                                }
                                EmailConnection.Close();
                                GETCredentials();
                                Password = RandomString(8);
                                bool saved = false;
                                for (iter = 0; iter < Name.Count(); iter++)
                                {
                                    string getvalue_ = Name[iter];
                                    int getidvalue = Convert.ToInt32(getvalue_);
                                    int forloopcount = CheckAlreadyAssigned(User_ID, getidvalue);
                                    if (forloopcount == 1)
                                    {
                                        using (SqlConnection conn = new SqlConnection(strconnect))
                                        {
                                            SqlCommand cmd = new SqlCommand("SP_SaveSiteAllocations", conn);
                                            cmd.Connection = conn;
                                            cmd.CommandType = CommandType.StoredProcedure;
                                            cmd.Parameters.AddWithValue("@Password", Password);
                                            cmd.Parameters.AddWithValue("@EmpUserID", User_ID);
                                            cmd.Parameters.AddWithValue("@SiteID", getvalue_);
                                            cmd.Parameters.AddWithValue("@CreatedBy", UserName);
                                            cmd.Parameters.AddWithValue("@SSitename", SiteName);
                                            cmd.Parameters.AddWithValue("@Designation", Designation1);

                                            conn.Open();
                                            int rc = cmd.ExecuteNonQuery();
                                            saved = true;

                                            cmd.Dispose();

                                        }
                                    }
                                }
                                if (saved && string.IsNullOrEmpty(Password) == false)
                                {
                                    using (SqlConnection myconnection1 = new SqlConnection(strconnect))
                                    {
                                        SqlCommand myCommand = new SqlCommand("SP_ViewEmpByIDAllocatedSite", myconnection1);
                                        myCommand.CommandType = CommandType.StoredProcedure;
                                        myCommand.Parameters.AddWithValue("@ID", User_ID);
                                        SqlDataAdapter adapter = new SqlDataAdapter(myCommand);
                                        DataTable dt = new DataTable();
                                        myconnection1.Open();
                                        adapter.Fill(dt);

                                        using (MailMessage mm = new MailMessage(DevEmail, EmailID))
                                        {
                                            mm.Subject = "Welcome ! Your LogIn ID And Password";

                                            string body = "Hello Mr/Miss." + UserEmpName ?? "";
                                            body += "<br /><br />Your Designation is: " + Designation;
                                            body += "<br /><br />Your Login Id  is: " + EmailID;
                                            body += "<br /><br />Your Password is: " + Password + " ";
                                            body += "<br /><br />Your Allocated Sites given below";

                                            body += " <table border=" + 1 + " cellpadding=" + 0 + " cellspacing=" + 0 + " width = " + 900 + "><tr bgcolor='#4da6ff'><td><b>Allocated Site Name</b></td></tr>";
                                            for (int i = 0; i < dt.Rows.Count; i++)
                                            {

                                                body += "<tr><td> " + dt.Rows[i]["Site_Name"] + "</td> </tr>";
                                            }
                                            body += "</table>";
                                            // The link in this branch points to a different
                                            // address than the one in the Admin/Manager branch.
                                            string href = HttpUtility.HtmlEncode("http://localhost:53687/UserLogIn/LogIn");
                                            body += "<html><body><br/><br/><a href=\"" + href + "\">Click here to login </a></body></html>";
                                            body += "<br /><br />Thanks";
                                            mm.Body = body;
                                            mm.IsBodyHtml = true;
                                            mm.Priority = MailPriority.Normal;
                                            SmtpClient smtp = new SmtpClient();
                                            smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                                            smtp.Host = DevHost;
                                            NetworkCredential NetworkCred = new NetworkCredential(DevEmail, DevPassword);
                                            smtp.Credentials = NetworkCred;
                                            smtp.Port = Convert.ToInt32(DevPort);
                                            try
                                            {
                                                smtp.Send(mm);

                                            }
                                            catch (Exception ex)
                                            {

                                            }
                                        }
                                        con.Close();
                                    }
                                }
                            }
                        }
                        catch (Exception EX)
                        {
                            // Same logging as the Admin/Manager branch: the last stack frame is
                            // this action, so the recorded line is in this method.
                            UserName = Session["UserName"].ToString();
                            string ErrMsg = EX.Message;
                            var st = new StackTrace(EX, true);
                            var LastFrame = st.GetFrame(st.FrameCount - 1);
                            string file = LastFrame.GetFileName();
                            string methodName = LastFrame.GetMethod().ToString();
                            int line = LastFrame.GetFileLineNumber();
                            string type = EX.GetType().Name;
                            ErrorController errorController = new ErrorController();
                            ErrorModel error = new ErrorModel();

                            error.ErrorLine = line;
                            error.ErrorMessage = ErrMsg;
                            error.ErrorMethodEvent = methodName;
                            error.ErrorPath = file;
                            error.ErrorType = type;
                            error.ErrUserName = UserName;
                            errorController.AddError(error);
                            return View();
                        }
                    }
                    // Same JSON result as the Admin/Manager branch.
                    return Json("UserAllocationSite", "Employee");
                }
                else 
                {
                    // Designations other than Admin, Manager and Supervisor are sent back to
                    // login.
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }
        /// <summary>
        /// Posted with an anti-forgery token. Removes one employee from one site by calling
        /// DeAssignEmployeeAll, then redirects to the allocation page.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeAssignEmployee(int UserId, int Siteid)
        {
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();

                    // Clears model state and fills the site list before the removal runs.
                    ModelState.Clear();
                    ViewBag.SitedeptList = BindSiteDetails();
                    // Called as an ordinary method, so its attributes, including the anti-forgery
                    // check, are not applied again. Its ActionResult is discarded and the redirect
                    // below is always returned, even when it logged an error and returned View().
                    DeAssignEmployeeAll(UserId, Siteid);
                    return RedirectToAction("UserAllocationSite");
                }
                else if (Session["Designation"].ToString() == "Supervisor")
                {
                    // Supervisor path with exactly the same steps as Admin/Manager.
                    UserName = Session["UserName"].ToString();
                    SiteName = Session["SiteName"].ToString();
                    Designation1 = Session["Designation"].ToString();

                    ModelState.Clear();
                    ViewBag.SitedeptList = BindSiteDetails();
                    DeAssignEmployeeAll(UserId, Siteid);
                    return RedirectToAction("UserAllocationSite");
                }
                else 
                {
                    // Any other designation is redirected to login.
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }
        }
        /// <summary>
        /// Removes one user–site allocation through SP_GetDeassignSite. The try also covers the
        /// session checks, so a failure there is logged as well.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeAssignEmployeeAll(int UserId, int SiteId)
        {
            try
            {
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        UserName = Session["UserName"].ToString();
                        SiteName = Session["SiteName"].ToString();
                        Designation1 = Session["Designation"].ToString();

                        // emp is a newly created model with only User_ID set. The "Please Select"
                        // test therefore depends on how EmployeeModel initialises EmpSiteName, not
                        // on anything in the request.
                        SiteModel site = new SiteModel();
                        EmployeeModel emp = new EmployeeModel();
                        emp.User_ID = UserId;
                        string SitesName = emp.EmpSiteName;
                        if (SitesName == "Please Select")
                        {
                            ViewBag.Message = "Please Choose Site For Allocation";
                        }
                        else
                        {
                            // Assigns the shared con field; the using block disposes that
                            // connection when it ends. The caller's name, site and designation go
                            // to the procedure as audit values.
                            using (con = new SqlConnection(strconnect))
                            {
                                SqlCommand DeassignCmd = new SqlCommand("SP_GetDeassignSite", con);
                                DeassignCmd.CommandType = CommandType.StoredProcedure;
                                DeassignCmd.Parameters.AddWithValue("@Userid", UserId);
                                DeassignCmd.Parameters.AddWithValue("@SiteID", SiteId);
                                DeassignCmd.Parameters.AddWithValue("@CreatedBy", UserName);
                                DeassignCmd.Parameters.AddWithValue("@SSitename", SiteName);
                                DeassignCmd.Parameters.AddWithValue("@Designation", Designation1);
                                con.Open();
                                // ExecuteNonQuery returns the affected row count. If the procedure
                                // suppresses counts it reports -1, and the success message is not
                                // set.
                                int Res = DeassignCmd.ExecuteNonQuery();
                                DeassignCmd.Dispose();
                                if (Res > 0)
                                {
                                    ViewBag.Message = "User DeAllocated From Site";
                                }

                                con.Close();
                            }
                        }
                        // Redirects whether or not a row was removed.
                        return RedirectToAction("UserAllocationSite");
                    }
                    else if (Session["Designation"].ToString() == "Supervisor")
                    {
                        // Supervisor path repeating the Admin/Manager removal with the same
                        // parameters.
                        UserName = Session["UserName"].ToString();
                        SiteName = Session["SiteName"].ToString();
                        Designation1 = Session["Designation"].ToString();

                        SiteModel site = new SiteModel();
                        EmployeeModel emp = new EmployeeModel();
                        emp.User_ID = UserId;
                        string SitesName = emp.EmpSiteName;
                        if (SitesName == "Please Select")
                        {
                            ViewBag.Message = "Please Choose Site For Allocation";
                        }
                        else
                        {
                            using (con = new SqlConnection(strconnect))
                            {
                                SqlCommand DeassignCmd = new SqlCommand("SP_GetDeassignSite", con);
                                DeassignCmd.CommandType = CommandType.StoredProcedure;
                                DeassignCmd.Parameters.AddWithValue("@Userid", UserId);
                                DeassignCmd.Parameters.AddWithValue("@SiteID", SiteId);
                                DeassignCmd.Parameters.AddWithValue("@CreatedBy", UserName);
                                DeassignCmd.Parameters.AddWithValue("@SSitename", SiteName);
                                DeassignCmd.Parameters.AddWithValue("@Designation", Designation1);
                                con.Open();
                                int Res = DeassignCmd.ExecuteNonQuery();
                                DeassignCmd.Dispose();
                                if (Res > 0)
                                {
                                    ViewBag.Message = "User DeAllocated From Site";
                                }

                                con.Close();
                            }
                        }
                        return RedirectToAction("UserAllocationSite");
                    }
                    else
                    {
                        // A designation outside the three allowed ones is redirected to login.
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
                // Reads UserName from session again for the log. The last frame of the trace
                // locates the failing statement within this action before the error is stored.
                UserName = Session["UserName"].ToString();
                string ErrMsg = ex.Message;
                var st = new StackTrace(ex, true);
                var LastFrame = st.GetFrame(st.FrameCount - 1);
                string file = LastFrame.GetFileName();
                string methodName = LastFrame.GetMethod().ToString();
                int line = LastFrame.GetFileLineNumber();
                string type = ex.GetType().Name;
                ErrorController errorController = new ErrorController();
                ErrorModel error = new ErrorModel();

                error.ErrorLine = line;
                error.ErrorMessage = ErrMsg;
                error.ErrorMethodEvent = methodName;
                error.ErrorPath = file;
                error.ErrorType = type;
                error.ErrUserName = UserName;
                errorController.AddError(error);
                // Returns the default view. When DeAssignEmployee made the call, this result is
                // ignored and its redirect is used instead.
                return View();
            }
        }
	}
}
