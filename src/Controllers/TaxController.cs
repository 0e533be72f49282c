/*
 * Manages tax records through stored procedures: admins can add, edit and delete taxes, and both
 * admins and managers can list them. Each action first checks session state and copies the user
 * name, site name and designation into instance fields. The write actions then pass those fields
 * to the procedures as audit parameters. Database writes run inside a try block whose catch builds
 * an ErrorModel from the exception's stack trace and hands it to ErrorController.AddError.
 * Successful edits and deletes, and the Clear and ClearEdit actions, redirect to ViewTax, which
 * renders the list that ViewALLTax reads from SP_ViewTaxDetails.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web;
using System.Web.Mvc;
using ParkingSystem.Models;


namespace ParkingSystem.Controllers
{
    public class TaxController : Controller
    {
        /// <summary>
        /// Connection string from the DBConnection configuration entry, read at construction; each
        /// action opens and disposes its own connection with it.
        /// </summary>
        private string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlCommand DeviceCommand;
        SqlDataReader dr;
        /// <summary>
        /// AddTax and DeleteTax assign a new connection to this field before use, so the instance
        /// created at construction is not the one they open.
        /// </summary>
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();
        /// <summary>
        /// result keeps the first column of the last row returned by SP_SaveTaxDetails, and Result
        /// holds it parsed as an int.
        /// </summary>
        int Result;
        /// <summary>
        /// Per-request copies of session values; the write actions send UserName, SiteName and
        /// Designation to the stored procedures, and each catch block records UserName.
        /// </summary>
        int UserId;
        int SiteID;
        string result;
        string UserName;
        string SiteName;
        string Designation;

        public ActionResult Index()
        {
            // Entered when at least one of the five session keys is non-null; unlike
            // SiteReportController, Designation is copied as well.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                UserName = Session["UserName"].ToString();
                UserId = Convert.ToInt32(Session["UserID"]);
                SiteID = Convert.ToInt32(Session["SiteID"]);
                SiteName = Session["SiteName"].ToString();
                Designation = Session["Designation"].ToString();
                return View();
            }
            return RedirectToAction("LogIn", "UserLogin");
        }
        //Add Tax
        public ActionResult AddTax()
        {
            // Shows the empty add form: the outer check lets through a session with any key set,
            // and only the designation "Admin" reaches the view, while every other path goes to
            // the login page.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();

                    ModelState.Clear();
                    return View();
                }
                return RedirectToAction("LogIn", "UserLogin");
            }
            return RedirectToAction("LogIn", "UserLogin");
        }
        /// <summary>
        /// Saves a new tax. With invalid model state the database call is skipped and the form is
        /// shown again with its validation errors; with a valid model SP_SaveTaxDetails is called
        /// with the form fields plus the session's user name, site name and designation.
        /// </summary>
        [HttpPost]
        public ActionResult AddTax(TaxModel Tax)
        {
            // Designation is checked before the try so that the comparison inside can read it; a
            // missing Designation goes straight to login.
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    if (ModelState.IsValid)
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        //To saveTax
                        using (DeviceCon = new SqlConnection(strconnect))
                        {
                            DeviceCommand = new SqlCommand("SP_SaveTaxDetails", DeviceCon);
                            DeviceCommand.Connection = DeviceCon;
                            DeviceCommand.CommandType = CommandType.StoredProcedure;
                            DeviceCommand.Parameters.AddWithValue("@TaxName", Tax.Tax_Name);
                            // Amount is sent as it comes from the model; AddWithValue infers the
                            // SQL parameter type from the .NET type of each value.
                            DeviceCommand.Parameters.AddWithValue("@Amount", Tax.Amount);
                            DeviceCommand.Parameters.AddWithValue("@Description", Tax.Description);
                            DeviceCommand.Parameters.AddWithValue("@CreatedBy", UserName);
                            DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                            DeviceCommand.Parameters.AddWithValue("@Designation", Designation);
                            DeviceCon.Open();
                            // Each row read overwrites result, so only the first column of the
                            // last row counts; with no rows result stays null, int.Parse throws,
                            // and the catch block takes over.
                            dr = DeviceCommand.ExecuteReader();
                            while (dr.Read())
                            {
                                result = dr[0].ToString();
                            }
                            Result = int.Parse(result);
                            // A positive value means a saved record: a returned "1" shows the
                            // success message and clears model state so the form comes back empty,
                            // while "0" or a negative number shows the already-available message
                            // and keeps the posted values.
                            if (Result > 0)
                            {
                                ViewBag.Message = "Tax Details Save Successfully";
                                ModelState.Clear();
                            }
                            else
                            {
                                ViewBag.Message = "Tax Details Details already Available";
                            }
                            DeviceCon.Close();
                        }
                    }
                    return View();
                }
                return RedirectToAction("LogIn", "UserLogin");
            }
            catch (Exception Ex)
            {
                UserName = Session["UserName"].ToString();
                var name = Ex.Message;
                // Passing true captures file and line details; the last frame is the one nearest
                // this action, and its file name and line are null and 0 when no debug symbols are
                // loaded.
                StackTrace trace = new StackTrace(Ex, true);
                string Path = trace.GetFrame(trace.FrameCount - 1).GetFileName();
                string method = trace.GetFrame(trace.FrameCount - 1).GetMethod().ToString();
                int line = trace.GetFrame(trace.FrameCount - 1).GetFileLineNumber();
                string exType = Ex.GetType().Name;
                ErrorController error = new ErrorController();
                ErrorModel Errmodel = new ErrorModel();
                Errmodel.ErrorLine = line;
                Errmodel.ErrorMessage = name;
                Errmodel.ErrorMethodEvent = method;
                Errmodel.ErrorPath = Path;
                Errmodel.ErrorType = exType;
                Errmodel.ErrUserName = UserName;
                error.AddError(Errmodel);
                // After the error is recorded the form view is returned with no model and no
                // message.
                return View();
            }
        }
        /// <summary>
        /// Sends admins to the tax list and everyone else, including sessions without a
        /// Designation, to the login page.
        /// </summary>
        [HttpGet]
        public ActionResult Clear()
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            if (Session["Designation"].ToString() == "Admin")
            {
                ModelState.Clear();
                return RedirectToAction("ViewTax");
            }
            return RedirectToAction("LogIn", "UserLogin");
        }
        /// <summary>
        /// Loads one tax for the edit form by calling SP_GetTaxDetailsByID with the route id; it is
        /// restricted to admins by the same session checks as AddTax.
        /// </summary>
        public ActionResult EditTax(int id)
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
                    TaxModel Tax = new TaxModel();
                    using (SqlConnection Connect = new SqlConnection(strconnect))
                    {
                        SqlCommand cmd = new SqlCommand("SP_GetTaxDetailsByID", Connect);
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(cmd);
                        // The parameter can be added after the adapter is created because the
                        // adapter holds this same command and runs it only in Fill.
                        cmd.Parameters.AddWithValue("@Tax_ID", id);
                        DataTable dbdataset = new DataTable();
                        Connect.Open();
                        sqlDataAdapter.Fill(dbdataset);
                        // Only the first row is used; when no row matches the id, the view
                        // receives a TaxModel with default values and Tax_ID 0.
                        if (dbdataset.Rows.Count > 0)
                        {
                            Tax.Tax_Name = dbdataset.Rows[0]["Tax_Name"].ToString();
                            Tax.Tax_ID = Convert.ToInt32(dbdataset.Rows[0]["Tax_ID"].ToString());
                            Tax.Amount = dbdataset.Rows[0]["Amount"].ToString();
                            Tax.Description = dbdataset.Rows[0]["Description"].ToString();
                            // Status is copied only in its string form; ViewALLTax also fills the
                            // boolean Status1 from the same column.
                            Tax.Status = dbdataset.Rows[0]["Status"].ToString();
                        }
                        Connect.Close();
                    }
                    return View(Tax);
                }
                return RedirectToAction("LogIn", "UserLogin");
            }
            return RedirectToAction("LogIn", "UserLogin");
        }
        /// <summary>
        /// Updates the tax given by id through SP_UpdateTaxDetails, sending the form fields and the
        /// session's user name, site name and designation as updateby, SSitename and Designation.
        /// </summary>
        [HttpPost]
        public ActionResult EditTax(int id, TaxModel Tax)
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    if (ModelState.IsValid)
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        using (SqlConnection Connect = new SqlConnection(strconnect))
                        {
                            SqlCommand cmd = new SqlCommand("SP_UpdateTaxDetails", Connect);
                            cmd.Connection = Connect;
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@Tax_ID", id);
                            cmd.Parameters.AddWithValue("@TaxName", Tax.Tax_Name);
                            cmd.Parameters.AddWithValue("@Amount", Tax.Amount);
                            cmd.Parameters.AddWithValue("@Description", Tax.Description);
                            cmd.Parameters.AddWithValue("@updateby", UserName);
                            cmd.Parameters.AddWithValue("@SSitename", SiteName);
                            cmd.Parameters.AddWithValue("@Designation", Designation);
                            Connect.Open();
                            // The code treats a negative return as success and redirects to the
                            // list; ExecuteNonQuery returns -1 when the executed statements report
                            // no affected-row count, and any count of 0 or more shows the
                            // not-updated message.
                            var i = cmd.ExecuteNonQuery();
                            if (i < 0)
                            {
                                ViewBag.Message = "Tax Details Update Successfully";
                                return RedirectToAction("ViewTax");
                            }
                            else
                            {
                                ViewBag.Message = "Tax Details Not Update Successfully";
                            }
                            Connect.Close();
                        }
                    }
                    // Reached with invalid model state or after a non-negative count; View()
                    // passes no model, so the form helpers rebuild the fields from the posted
                    // values held in ModelState.
                    return View();
                }
                return RedirectToAction("LogIn", "UserLogin");
            }
            catch (Exception Ex)
            {
                UserName = Session["UserName"].ToString();
                var name = Ex.Message;
                StackTrace trace = new StackTrace(Ex, true);
                string Path = trace.GetFrame(trace.FrameCount - 1).GetFileName();
                string method = trace.GetFrame(trace.FrameCount - 1).GetMethod().ToString();
                int line = trace.GetFrame(trace.FrameCount - 1).GetFileLineNumber();
                string exType = Ex.GetType().Name;
                ErrorController error = new ErrorController();
                ErrorModel Errmodel = new ErrorModel();
                Errmodel.ErrorLine = line;
                Errmodel.ErrorMessage = name;
                Errmodel.ErrorMethodEvent = method;
                Errmodel.ErrorPath = Path;
                Errmodel.ErrorType = exType;
                Errmodel.ErrUserName = UserName;
                error.AddError(Errmodel);
                return View();
            }
        }
        /// <summary>
        /// Same routing as Clear: admins go to ViewTax and all others go to the login page.
        /// </summary>
        public ActionResult ClearEdit()
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            if (Session["Designation"].ToString() == "Admin")
            {
                ModelState.Clear();
                return RedirectToAction("ViewTax");
            }
            return RedirectToAction("LogIn", "UserLogin");
        }
        /// <summary>
        /// Deletes a tax through SP_DeleteTaxDetails; the anti-forgery attribute rejects the POST
        /// before this code runs unless the request carries a token that matches the one issued
        /// with the form.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteTax(int id)
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {
                if (Session["Designation"].ToString() == "Admin")
                {
                    if (ModelState.IsValid)
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // Same connection handling as AddTax: the field gets a new connection that
                        // the using block disposes.
                        using (DeviceCon = new SqlConnection(strconnect))
                        {
                            DeviceCommand = new SqlCommand("SP_DeleteTaxDetails", DeviceCon);
                            DeviceCommand.Connection = DeviceCon;
                            DeviceCommand.CommandType = CommandType.StoredProcedure;
                            DeviceCommand.Parameters.AddWithValue("@Tax_ID", id);
                            DeviceCommand.Parameters.AddWithValue("@updateby", UserName);
                            DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                            DeviceCommand.Parameters.AddWithValue("@Designation", Designation);
                            DeviceCon.Open();
                            var i = DeviceCommand.ExecuteNonQuery();
                            // Same rule as the update: only a negative return is treated as a
                            // successful delete.
                            if (i < 0)
                            {
                                ViewBag.Message = "Tax Details Delete Successfully";
                            }
                            else
                            {
                                ViewBag.Message = "Tax Details Not Delete Successfully";
                            }
                            DeviceCon.Close();
                            ModelState.Clear();
                        }
                    }
                    // Every path through the admin branch, whether the model is valid or not, ends
                    // at the tax list; only an exception returns a view from this action.
                    return RedirectToAction("ViewTax");
                }
                return RedirectToAction("LogIn", "UserLogin");
            }
            catch (Exception Ex)
            {
                UserName = Session["UserName"].ToString();
                var name = Ex.Message;
                StackTrace trace = new StackTrace(Ex, true);
                string Path = trace.GetFrame(trace.FrameCount - 1).GetFileName();
                string method = trace.GetFrame(trace.FrameCount - 1).GetMethod().ToString();
                int line = trace.GetFrame(trace.FrameCount - 1).GetFileLineNumber();
                string exType = Ex.GetType().Name;
                ErrorController error = new ErrorController();
                ErrorModel Errmodel = new ErrorModel();
                Errmodel.ErrorLine = line;
                Errmodel.ErrorMessage = name;
                Errmodel.ErrorMethodEvent = method;
                Errmodel.ErrorPath = Path;
                Errmodel.ErrorType = exType;
                Errmodel.ErrUserName = UserName;
                error.AddError(Errmodel);
                return View();
            }
        }

        /// <summary>
        /// Unlike the editing actions, the list accepts both the Admin and Manager designations; it
        /// clears model state and renders the rows returned by ViewALLTax.
        /// </summary>
        public ActionResult ViewTax()
        {
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    ModelState.Clear();
                    return View(ViewALLTax());
                }
                return RedirectToAction("LogIn", "UserLogin");
            }
            return RedirectToAction("LogIn", "UserLogin");
        }
        /// <summary>
        /// Reads all taxes from SP_ViewTaxDetails into a DataTable and converts each row to a
        /// TaxModel; an empty table gives an empty list.
        /// </summary>
        public List<TaxModel> ViewALLTax()
        {
            List<TaxModel> TaxViewList = new List<TaxModel>();
            using (SqlConnection Connect = new SqlConnection(strconnect))
            {
                SqlCommand cmd = new SqlCommand("SP_ViewTaxDetails", Connect);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(cmd);
                DataTable dbdataset = new DataTable();
                Connect.Open();
                sqlDataAdapter.Fill(dbdataset);
                // The table is already filled in memory, so the connection can be closed before
                // the rows are walked.
                Connect.Close();
                foreach (DataRow dr in dbdataset.Rows)
                {
                    TaxViewList.Add(new TaxModel
                    {
                        Tax_ID = Convert.ToInt32(dr["Tax_ID"]),
                        Tax_Name = Convert.ToString(dr["Tax_Name"]),
                        Amount = Convert.ToString(dr["Amount"]),
                        Description = Convert.ToString(dr["Description"]),
                        Status1 = Convert.ToBoolean(dr["Status"]),
                        Status = Convert.ToString(dr["Status"])
                    });
                }
                return TaxViewList;
            }
        }
    }
}
