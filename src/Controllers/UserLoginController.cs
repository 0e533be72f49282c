/*
 * Handles sign-in, sign-out, password recovery and password change for the parking web app,
 * calling SQL Server stored procedures and keeping the signed-in identity in session state. The
 * login POST tries one authentication procedure and falls back to a second only when the first
 * returns no rows; a match writes user, site and role values into Session and redirects to Home.
 * Recovery is a two-step flow: ForgetPassword mails an eight-letter code and stores it only after
 * the send succeeds, and ResetPassword compares a user-entered code with the stored one before
 * saving the new password. GETCredentials must run before any mail is built, because it fills the
 * Dev* fields that ForgetPassword reads. Exceptions in the POST actions are packed into an
 * ErrorModel, handed to ErrorController.AddError, and the same view is shown again.
 */
using ParkingSystem.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace ParkingSystem.Controllers
{
    public class UserLoginController : Controller
    {
        /// <summary>
        /// Read when the controller is constructed; if the "DBConnection" entry is absent from
        /// configuration, the indexer yields null and construction throws.
        /// </summary>
        private string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        private static Random random = new Random((int)DateTime.Now.Ticks);
        SqlConnection DeviceCon = new SqlConnection();

        SqlConnection con = new SqlConnection();

        /// <summary>
        /// Per-instance scratch values; the actions fill them from Session or from query results,
        /// and nothing carries them between requests except Session itself.
        /// </summary>
        private int UserId;
        private int SiteID;
        /// <summary>
        /// Filled by ResetPassword from the code lookup; stays null when no row matches, so the
        /// code comparison fails.
        /// </summary>
        private string dbCode;
        /// <summary>
        /// Filled by the ChangePassword POST from the stored-password lookup and compared with the
        /// old password the user typed.
        /// </summary>
        private string dbPassword;
        private string UserName;
        private string SiteName;
        private string EmailID;
        private string Designation;
        /// <summary>
        /// Fields filled by GETCredentials from the SMTP settings row; ForgetPassword uses them as
        /// sender address, login, host and port.
        /// </summary>
        private string DevEmail;
        private string DevPassword;
        private string DevPort;
        private string DevHost;
        // GET: UserLogIn
        public ActionResult Index()
        {
            // The condition passes if any one of the five keys is set; the values are then copied
            // into the instance fields before the view is shown.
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
                // No session identity at all, so the user is sent to the login form.
                return RedirectToAction("LogIn", "UserLogin");
            }
        }

        public ActionResult LogIn()
        {
            return View();
        }

        /// <summary>
        /// Login POST. It returns to Home on a match and otherwise shows the login view again, with
        /// a message only when the fallback procedure also fails.
        /// </summary>
        [HttpPost]
        public ActionResult LogIn(UserLogInModel User)
        {
            try
            {
                #region
                // An invalid model skips every query and falls through to the plain view, which
                // shows the validation errors.
                if (ModelState.IsValid)
                {
                    DataTable dtl = new DataTable();
                    string UserEmailID = User.Email;
                    string UserPassword = User.Password;
                    List<UserLogInModel> hDets = new List<UserLogInModel>();
                 
                    // First attempt: SP_HRAuthentication is matched on the submitted email and
                    // password passed as parameters.
                    using (SqlConnection conn = new SqlConnection(strconnect))
                    {
                        SqlCommand cmd = new SqlCommand("SP_HRAuthentication", conn);
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlDataAdapter sde = new SqlDataAdapter(cmd);
                        cmd.Parameters.AddWithValue("@EmailID", UserEmailID);
                        cmd.Parameters.AddWithValue("@Password", UserPassword);
                        conn.Open();
                        sde.Fill(dtl);
                        // One or more rows means a match. Each row adds a site to the list kept in
                        // Session["empsitelist"], while identity values come from row 0 only. For
                        // example, rows for sites 3 and 5 give a two-entry list, but
                        // Session["SiteID"] is "3".
                        if (dtl.Rows.Count > 0)
                        {
                            string name = dtl.Rows[0]["Site_Name"].ToString();
                            foreach (DataRow dr1 in dtl.Rows)
                            {
                                hDets.Add(new UserLogInModel
                                {
                                    SiteID = Convert.ToInt32(dr1["Site_ID"]),
                                    SiteName = Convert.ToString(dr1["Site_Name"])
                                });
                            }
                            Session["empsitelist"] = hDets;
                            // The role comes from row 0 and is compared case-sensitively against
                            // four values. Each branch writes the same session keys, sets
                            // LoginType to the matched role, and redirects. Any other value skips
                            // the session writes and ends at the plain view without a message;
                            // because the fallback sits in the else branch, it is not tried in
                            // that case.
                            string Designation = dtl.Rows[0]["User_Type"].ToString();
                            if (Designation.Equals("Operator"))
                            {
                                string UserID = dtl.Rows[0]["User_ID"].ToString();
                                string UserName = dtl.Rows[0]["User_Name"].ToString();
                                string Email = dtl.Rows[0]["UserLogInID"].ToString();
                                string CreatedBy = dtl.Rows[0]["CreatedBy"].ToString();              
                                string SiteId = dtl.Rows[0]["Site_ID"].ToString();
                                string SiteName = dtl.Rows[0]["Site_Name"].ToString();
                                Session["UserID"] = UserID;
                                Session["UserName"] = UserName;
                                Session["CreatedBy"] = CreatedBy;
                                Session["Designation"] = Designation;
                                Session["EmailID"] = Email;
                                Session["SiteID"] = SiteId;
                                Session["SiteName"] = SiteName;
                                Session["LoginType"] = "Operator";
                                return RedirectToAction("Index", "Home");
                            }
                            else if (Designation.Equals("Manager"))
                            {
                                string UserID = dtl.Rows[0]["User_ID"].ToString();
                                string UserName = dtl.Rows[0]["User_Name"].ToString();
                                string Email = dtl.Rows[0]["UserLogInID"].ToString();
                                string CreatedBy = dtl.Rows[0]["CreatedBy"].ToString();            
                                string SiteId = dtl.Rows[0]["Site_ID"].ToString();
                                string SiteName = dtl.Rows[0]["Site_Name"].ToString();

                                Session["UserID"] = UserID;
                                Session["UserName"] = UserName;
                                Session["CreatedBy"] = CreatedBy;
                                Session["Designation"] = Designation;
                                Session["EmailID"] = Email;                              
                                Session["SiteID"] = SiteId;
                                Session["SiteName"] = SiteName;
                                Session["LoginType"] = "Manager";
                                return RedirectToAction("Index", "Home");
                            }
                            else if (Designation.Equals("Supervisor"))
                            {
                                string UserID = dtl.Rows[0]["User_ID"].ToString();
                                string UserName = dtl.Rows[0]["User_Name"].ToString();
                                string Email = dtl.Rows[0]["UserLogInID"].ToString();
                                string CreatedBy = dtl.Rows[0]["CreatedBy"].ToString();          
                                string SiteId = dtl.Rows[0]["Site_ID"].ToString();
                                string SiteName = dtl.Rows[0]["Site_Name"].ToString();

                                Session["UserID"] = UserID;
                                Session["UserName"] = UserName;
                                Session["CreatedBy"] = CreatedBy;
                                Session["Designation"] = Designation;
                                Session["EmailID"] = Email;
                               
                                Session["SiteID"] = SiteId;
                                Session["SiteName"] = SiteName;
                                Session["LoginType"] = "Supervisor";
                                return RedirectToAction("Index", "Home");
                            }
                            else if (Designation.Equals("Admin"))
                            {
                                string UserID = dtl.Rows[0]["User_ID"].ToString();
                                string UserName = dtl.Rows[0]["User_Name"].ToString();
                                string Email = dtl.Rows[0]["UserLogInID"].ToString();
                                string CreatedBy = dtl.Rows[0]["CreatedBy"].ToString();            
                                string SiteId = dtl.Rows[0]["Site_ID"].ToString();
                                string SiteName = dtl.Rows[0]["Site_Name"].ToString();

                                Session["UserID"] = UserID;
                                Session["UserName"] = UserName;
                                Session["CreatedBy"] = CreatedBy;
                                Session["Designation"] = Designation;
                                Session["EmailID"] = Email;                            
                                Session["SiteID"] = SiteId;
                                Session["SiteName"] = SiteName;
                                Session["LoginType"] = "Admin";

                                return RedirectToAction("Index", "Home");
                            }                      
                            // Reached only when the role matched none of the four branches.
                            conn.Close();
                        }
                        else
                        {
                            // Fallback when the first procedure returned no rows:
                            // SP_AdminAuthentication is called with the same credentials on a
                            // separate connection, and its columns are named differently (SiteID,
                            // ID, Createby and so on).
                            using (SqlConnection cons = new SqlConnection(strconnect))
                            {
                            SqlCommand cmds = new SqlCommand("SP_AdminAuthentication", cons);
                            cmds.CommandType = CommandType.StoredProcedure;
                            SqlDataAdapter sdes = new SqlDataAdapter(cmds);
                            DataTable dts = new DataTable();
                            cmds.Parameters.AddWithValue("@EmailID", User.Email);
                            cmds.Parameters.AddWithValue("@Password", User.Password);
                            cons.Open();                            
                            sdes.Fill(dts);
                            // This path needs exactly one row; zero rows or two or more rows both
                            // count as a failed login and set the message below.
                            if (dts.Rows.Count == 1)
                            {                               
                                string name = dts.Rows[0]["SiteName"].ToString();
                                foreach (DataRow dr1 in dts.Rows)
                                {
                                    hDets.Add(new UserLogInModel
                                    {
                                         SiteID= Convert.ToInt32(dr1["SiteID"]),
                                         SiteName= Convert.ToString(dr1["SiteName"])
                                    });
                                }
                                Session["empsitelist"] = hDets;
                                string Designation = dts.Rows[0]["LoginType"].ToString();
                                string UserID = dts.Rows[0]["ID"].ToString();
                                string UserName = dts.Rows[0]["UserName"].ToString();
                                string Email = dts.Rows[0]["EmailID"].ToString();
                                string CreatedBy = dts.Rows[0]["Createby"].ToString();
                                string SiteName = dts.Rows[0]["SiteName"].ToString();
                                string SiteId = dts.Rows[0]["SiteID"].ToString();
                                // LoginType is written only for "Admin". For any other designation
                                // it is left unset, but the remaining keys are still written and
                                // the redirect still happens.
                                if (Designation.Equals("Admin"))//Admin Login
                                {
                                    Session["LoginType"] = "Admin";
                                }                                            
                                Session["UserID"] = UserID;
                                Session["UserName"] = UserName;
                                Session["CreatedBy"] = CreatedBy;
                                Session["Designation"] = Designation;
                                Session["EmailID"] = Email;
                                Session["SiteName"] = SiteName;
                                Session["SiteID"] = SiteId;
                                return RedirectToAction("Index", "Home");
                            }                           
                            // Set only when the fallback did not return exactly one row, so the
                            // user sees a credentials error.
                            ViewBag.Message = "Please Check User Name Or Password";
                            cons.Close();
                            }
                        }
                    }
                }
                #endregion
                // Reached after an invalid model, an unrecognised role from the first procedure,
                // or a failed fallback.
                return View();
            }
            catch (Exception ex)
            {
                // The last frame of the exception's trace is the outermost one it passed through,
                // here this action. The file name and line come from debug symbols and are null
                // and 0 when none are loaded.
                string message = ex.Message;
                StackTrace trace = new StackTrace(ex, true);
                string path = trace.GetFrame(trace.FrameCount - 1).GetFileName();
                string methodname = trace.GetFrame(trace.FrameCount - 1).GetMethod().ToString();
                int line = trace.GetFrame(trace.FrameCount - 1).GetFileLineNumber();
                string errtype = ex.GetType().Name;
                // The controller is created directly as a plain object rather than through
                // routing, and only its AddError method is used, to record the details.
                var errrr = new ErrorController();
                var errormodel = new ErrorModel();
                errormodel.ErrorLine = line;
                errormodel.ErrorMessage = message;
                errormodel.ErrorMethodEvent = methodname;
                errormodel.ErrorPath = path;
                errormodel.ErrorType = errtype;
                // The submitted email is recorded as the user because no session identity exists
                // yet.
                errormodel.ErrUserName = User.Email;
                errrr.AddError(errormodel);
                return View();
            }
            finally
            {
            }
        }

        /// <summary>
        /// Clears posted values and redirects to the GET login action, so the form renders empty.
        /// </summary>
        [HttpGet]
        public ActionResult Clear()
        {
            ModelState.Clear();
            return RedirectToAction("LogIn");
        }

        /// <summary>
        /// FormsAuthentication.SignOut removes the forms-authentication cookie, and Session.Abandon
        /// drops every key that LogIn wrote once the request ends.
        /// </summary>
        public ActionResult LogOut()
        {
            ModelState.Clear();
            FormsAuthentication.SignOut();
            Session.Abandon();
            return RedirectToAction("LogIn", "UserLogin");
        }

        /// <summary>
        /// Builds a string of `size` uppercase letters. Each letter takes four fresh bytes from the
        /// cryptographic generator, reads them as a UInt32, reduces the value modulo 26 and adds
        /// 65. For example, a value of 27 gives 27 % 26 = 1 and 65 + 1 = 66, which is 'B'. A size
        /// of 0 returns an empty string.
        /// </summary>
        string RandomString(int size)
        {
            StringBuilder builder = new StringBuilder();
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < size; i++)
                {
                    rng.GetBytes(buffer);
                    char ch = Convert.ToChar(65 + (int)(BitConverter.ToUInt32(buffer, 0) % 26));
                    builder.Append(ch);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Loads the outgoing mail account from the first row of SP_GetEmailCreadential. With no
        /// rows the Dev* fields stay null, so building the sender address in ForgetPassword throws
        /// and the outer handler records the error.
        /// </summary>
        public void GETCredentials()
        {
            using (SqlConnection cons = new SqlConnection(strconnect))
            {
                SqlCommand cmd = new SqlCommand("SP_GetEmailCreadential", cons);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                cons.Open();
                sda.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    DevEmail = dt.Rows[0]["UserEmail_ID"].ToString();
                    DevPassword = dt.Rows[0]["Password"].ToString();
                    DevHost = dt.Rows[0]["Host"].ToString();
                    DevPort = dt.Rows[0]["PortNumber"].ToString();
                }
                cons.Close();
            }
        }

        public ActionResult ForgetPassword()
        {
            return View();
        }

        /// <summary>
        /// Recovery POST: it looks up the account, mails a code, and saves the code only when the
        /// mail was sent.
        /// </summary>
        [HttpPost]
        public ActionResult ForgetPassword(ForgetPsswordModel ForgetPass)
        {
            try
            {
                if (ModelState.IsValid)
                {                   
                    // The code is generated before the account lookup and consists only of the
                    // letters A–Z.
                    string codestring = RandomString(8);                 
                    // This connection is not wrapped in using; it is opened and closed explicitly
                    // around the fill.
                    SqlConnection Uncon = new SqlConnection(strconnect);
                    SqlCommand Uncmd = new SqlCommand("SP_ForgetPasswordHR", Uncon);
                    Uncmd.CommandType = CommandType.StoredProcedure;
                    SqlDataAdapter Unda = new SqlDataAdapter(Uncmd);
                    Uncmd.Parameters.AddWithValue("@EmailID", ForgetPass.Email);
                    DataTable unds = new DataTable();
                    Uncon.Open();
                    Unda.Fill(unds);
                    // When no account matches, ForgetPass keeps the email as submitted and its
                    // UserName and Designation keep their bound values, and the mail step below
                    // still runs with them.
                    if (unds.Rows.Count > 0)
                    {
                        ForgetPass.UserName = unds.Rows[0]["User_Name"].ToString();
                        ForgetPass.Email = unds.Rows[0]["UserLogInID"].ToString();
                        ForgetPass.Designation = unds.Rows[0]["User_Type"].ToString();
                    }
                    Uncon.Close();
                    // Must run before the SMTP client is configured, since DevEmail, DevHost,
                    // DevPort and DevPassword come from it.
                    GETCredentials();                   
                    // RandomString(8) always returns eight letters, so this branch is taken.
                    if (!String.IsNullOrEmpty(codestring))
                    {
                        var ToEmail = ForgetPass.Email;
                        var ToUserName = ForgetPass.UserName;
                        var Designation= ForgetPass.Designation;
                        SmtpClient client = new SmtpClient();
                        MailMessage mailMessage = new MailMessage();
                        MailAddress fromAddress = new MailAddress(DevEmail);
                        client.Host = DevHost;
                        // The port is stored as text; a non-numeric value throws FormatException,
                        // which the outer handler records.
                        client.Port = Convert.ToInt32(DevPort);
                        mailMessage.From = fromAddress;
                        mailMessage.To.Add(ToEmail);
                        mailMessage.Subject = ToUserName + "!Forgot Password:Your code";
                        mailMessage.IsBodyHtml = true;
                        mailMessage.Priority = MailPriority.Normal; ;
                        // The HTML body uses <br /> line breaks and carries the user's name, role,
                        // sign-in email and the code, followed by a link to the reset page.
                        string msg = "Hello Mr/Miss," + ToUserName;
                        msg += "<br />";
                        msg += "Respective Designation : " + Designation +"<br />";
                        msg += "We received a request to reset the  password on your account";
                        msg += "<br />";
                        msg += "Your Signin EmailId is: " + ToEmail + "<br />";
                        msg += "Your Code string:" + codestring + "<br />";
                        var url = HttpUtility.HtmlEncode("https://portal.example/UserLogIn/ResetPassword");
                        msg += "<html><body><br/><br/><a href=\"" + url + "\">Click here to Reset Password </a></body></html>";
                        msg += "<br /><br />Thanks & Regards.";
                        mailMessage.Body = msg;
                        client.DeliveryMethod = SmtpDeliveryMethod.Network;
                        client.Credentials = new NetworkCredential(DevEmail, DevPassword);
                        // SP_SaveCodeString runs only after Send returns, so a failed send saves
                        // no new code and sets no message. The exception is caught here, so the
                        // outer handler never records it.
                        try
                        {
                            client.Send(mailMessage);
                            SqlConnection Uncon1 = new SqlConnection(strconnect);
                            SqlCommand Uncmd1 = new SqlCommand("SP_SaveCodeString", Uncon1);
                            Uncmd1.Connection = Uncon1;
                            Uncmd1.CommandType = CommandType.StoredProcedure;
                            Uncmd1.Parameters.AddWithValue("@Codestring", codestring);
                            Uncmd1.Parameters.AddWithValue("@EmailID", ToEmail);
                            Uncmd1.Parameters.AddWithValue("@Designation", Designation);
                            Uncmd1.Parameters.AddWithValue("@Username", ToUserName);
                            Uncon1.Open();
                            Uncmd1.ExecuteNonQuery();
                            Uncon1.Close();
                            ViewBag.Message = "Email Send For Forget Password";
                        }
                        catch (Exception ex)
                        {
                            var check = ex.Message;
                        }
                    }
                }
                // No model is passed to the view, and clearing ModelState stops the posted email
                // from being shown again.
                ModelState.Clear();
                return View();
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                StackTrace trace = new StackTrace(ex, true);
                string path = trace.GetFrame(trace.FrameCount - 1).GetFileName();
                string methodname = trace.GetFrame(trace.FrameCount - 1).GetMethod().ToString();
                int line = trace.GetFrame(trace.FrameCount - 1).GetFileLineNumber();
                string errtype = ex.GetType().Name;
                var errrr = new ErrorController();
                var errormodel = new ErrorModel();
                errormodel.ErrorLine = line;
                errormodel.ErrorMessage = message;
                errormodel.ErrorMethodEvent = methodname;
                errormodel.ErrorPath = path;
                errormodel.ErrorType = errtype;
                // The email recorded here may be the one returned by the lookup, since the lookup
                // overwrote ForgetPass.Email.
                errormodel.ErrUserName = ForgetPass.Email;
                errrr.AddError(errormodel);
                return View();
            }
            finally
            {
            }
        }

        public ActionResult ResetPassword()
        {
            return View();
        }

        /// <summary>
        /// Reset POST: it compares the mailed code with the stored one and saves ConfirmPassword as
        /// the new password only on a match.
        /// </summary>
        [HttpPost]
        public ActionResult ResetPassword(ResetPasswordModel ResetPassword)
        {
            #region
            try
            {
                if (ModelState.IsValid)
                {
                    string pasword;
                    // SP_ViewCodeString finds the stored code by email; row 0 also supplies the
                    // user ID and the stored login ID, which replace the posted email.
                    using (SqlConnection cons = new SqlConnection(strconnect))
                    {
                        SqlCommand cmd = new SqlCommand("SP_ViewCodeString", cons);
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlDataAdapter sda = new SqlDataAdapter(cmd);
                        cmd.Parameters.AddWithValue("@EmailID", ResetPassword.Email);
                        DataTable ds = new DataTable();
                        cons.Open();
                        sda.Fill(ds);
                        if (ds.Rows.Count > 0)
                        {
                            ResetPassword.UserID = Convert.ToInt32(ds.Rows[0]["User_ID"].ToString());
                            ResetPassword.Email = ds.Rows[0]["UserLogInID"].ToString();
                            dbCode = ds.Rows[0]["ResetPasswordCode"].ToString();
                        }
                        cons.Close();
                    }
                    // The entered code is upper-cased because RandomString emits only A–Z, so
                    // "abcdefgh" matches a stored "ABCDEFGH". A null code throws here and is
                    // recorded by the catch.
                    pasword = ResetPassword.Code.ToUpper();
                    // An ordinal, null-tolerant comparison; with no matching row dbCode is null
                    // and the mismatch message is shown.
                    if (string.Equals(dbCode, pasword))
                    {
                        using (SqlConnection Resetcon = new SqlConnection(strconnect))
                        {
                            SqlCommand Resetcmd = new SqlCommand("SP_SaveForgetPassword", Resetcon);
                            Resetcmd.Connection = Resetcon;
                            Resetcmd.CommandType = CommandType.StoredProcedure;
                            Resetcmd.Parameters.AddWithValue("@EmailID", ResetPassword.Email);
                            Resetcmd.Parameters.AddWithValue("@UserID", ResetPassword.UserID);
                            Resetcmd.Parameters.AddWithValue("@Password", ResetPassword.ConfirmPassword);
                            Resetcon.Open();
                            // Success is taken as a negative return. ExecuteNonQuery gives -1 when
                            // the procedure reports no row counts, for example under SET NOCOUNT
                            // ON, while a count of 0 or more takes the failure branch.
                            if (Resetcmd.ExecuteNonQuery() < 0)
                            {
                                ViewBag.Message = "Password Change Successfully";
                            }
                            else
                            {
                                ViewBag.Message = "Password Change Unsuccessfully";
                            }
                            Resetcon.Close();
                        }
                    }
                    else
                    {
                        ViewBag.Message = "Code String Not Match!Check Email";
                    }
                    // Runs on both the match and the mismatch path, so the redisplayed form never
                    // keeps the code or the passwords.
                    ResetclearAll();
                }

                return View();
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                StackTrace trace = new StackTrace(ex, true);
                string path = trace.GetFrame(trace.FrameCount - 1).GetFileName();
                string methodname = trace.GetFrame(trace.FrameCount - 1).GetMethod().ToString();
                int line = trace.GetFrame(trace.FrameCount - 1).GetFileLineNumber();
                string errtype = ex.GetType().Name;
                var errrr = new ErrorController();
                var errormodel = new ErrorModel();
                errormodel.ErrorLine = line;
                errormodel.ErrorMessage = message;
                errormodel.ErrorMethodEvent = methodname;
                errormodel.ErrorPath = path;
                errormodel.ErrorType = errtype;
                errormodel.ErrUserName = ResetPassword.Email;
                errrr.AddError(errormodel);
                return View();
            }
            finally
            {
            }
            #endregion
        }

        /// <summary>
        /// The output is affected only through ModelState.Clear, which makes the returned view
        /// render its fields empty.
        /// </summary>
        public void ResetclearAll()
        {
            ResetPasswordModel reset = new ResetPasswordModel();
            reset.Email = string.Empty;
            reset.Code = string.Empty;
            reset.Password = string.Empty;
            reset.ConfirmPassword = string.Empty;
            ModelState.Clear();
        }

        /// <summary>
        /// The same any-key session check as Index, over three keys; the values are copied into
        /// fields and the form is shown, and without a session identity the user goes to login.
        /// </summary>
        public ActionResult ChangePassword()
        {
            if (Session["UserName"] != null || Session["UserID"] != null || Session["EmailID"] != null)
            {
                UserName = Session["UserName"].ToString();
                UserId = Convert.ToInt32(Session["UserID"]);
                EmailID = Session["EmailID"].ToString();
                return View();
            }
            else
            {
                return RedirectToAction("LogIn");
            }
        }

        /// <summary>
        /// Change POST: it compares the typed old password with the stored one and sends both old
        /// and new values to SP_ChangePassword.
        /// </summary>
        [HttpPost]
        public ActionResult ChangePassword(ChangePasswordModel ChangePassword)
        {
            // Only Designation is checked before the session values below are read.
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            #region
            try
            {
                if (ModelState.IsValid)
                {
                    // Identity comes from Session, and the posted UserID, UserName and Email are
                    // overwritten with it just below.
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    EmailID = Session["EmailID"].ToString();
               
                    using (SqlConnection conn = new SqlConnection(strconnect))
                    {
                        ChangePassword.UserID = UserId;
                        ChangePassword.UserName = UserName;
                        ChangePassword.Email = EmailID;
                        // SP_ViewPassword is looked up by the session email. A missing row leaves
                        // dbPassword null, so any non-null old password fails the comparison.
                        SqlCommand cmd = new SqlCommand("SP_ViewPassword", conn);
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlDataAdapter sda = new SqlDataAdapter(cmd);
                        cmd.Parameters.AddWithValue("@EmailID", ChangePassword.Email);
                        DataTable dt = new DataTable();
                        conn.Open();
                        sda.Fill(dt);
                        if (dt.Rows.Count > 0)
                        {
                            dbPassword = dt.Rows[0]["Password"].ToString();
                            ChangePassword.Email = dt.Rows[0]["UserLogInID"].ToString();
                        }
                        conn.Close();
                    }
                    // An exact, case-sensitive comparison of the stored password with the password
                    // the user typed as the old one.
                    if (string.Equals(dbPassword, ChangePassword.OldPassword))
                    {
                        using (SqlConnection Ccon = new SqlConnection(strconnect))
                        {
                            SqlCommand Ccmd = new SqlCommand("SP_ChangePassword", Ccon);
                            Ccmd.Connection = Ccon;
                            Ccmd.CommandType = CommandType.StoredProcedure;
                            Ccmd.Parameters.AddWithValue("@EmailID", ChangePassword.Email);
                            Ccmd.Parameters.AddWithValue("@UserID", ChangePassword.UserID);
                            Ccmd.Parameters.AddWithValue("@Password", ChangePassword.OldPassword);
                            Ccmd.Parameters.AddWithValue("@NewPassword", ChangePassword.ConfirmPassword);
                            Ccon.Open();
                            // Uses the same -1 success convention as the reset save: a
                            // non-negative row count is reported as a failed change.
                            if (Ccmd.ExecuteNonQuery() < 0)
                            {
                                ViewBag.Message = "User Change Password Successfully";
                            }
                            else
                            {
                                ViewBag.Message = "User Password Not Change";
                            }
                            Ccon.Close();
                        }
                    }
                    else
                    {
                        ViewBag.Message = "User Old Password Not Match";
                    }
                    // Clears posted values on both paths, so the password fields render empty.
                    clearChange();
                }
                return View();
            }
            catch (Exception ex)
            {
                // The user name is read from Session again for the error record, since the field
                // may not have been set before the failure.
                UserName = Session["UserName"].ToString();
                string message = ex.Message;
                StackTrace trace = new StackTrace(ex, true);
                string path = trace.GetFrame(trace.FrameCount - 1).GetFileName();
                string methodname = trace.GetFrame(trace.FrameCount - 1).GetMethod().ToString();
                int line = trace.GetFrame(trace.FrameCount - 1).GetFileLineNumber();
                string errtype = ex.GetType().Name;
                var errrr = new ErrorController();
                var errormodel = new ErrorModel();
                errormodel.ErrorLine = line;
                errormodel.ErrorMessage = message;
                errormodel.ErrorMethodEvent = methodname;
                errormodel.ErrorPath = path;
                errormodel.ErrorType = errtype;
                errormodel.ErrUserName = UserName;
                errrr.AddError(errormodel);
                return View();
            }
            finally
            {
            }
            #endregion
        }

        /// <summary>
        /// Clears ModelState so the change-password form is shown without the values just posted.
        /// </summary>
        public void clearChange()
        {
            ModelState.Clear();
        }
    }
}
