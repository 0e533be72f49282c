/*
 * Serves the parking vehicle-report pages of an ASP.NET MVC site and reads all of its data through
 * SQL Server stored procedures. Each action checks session values for user name, user ID,
 * designation, site ID and site name. It then fills ViewBag with the site and vehicle-type
 * dropdown lists, the report rows and a total amount, and either renders a view or redirects to
 * the UserLogin page. Search posts run the report procedure and a matching total procedure with
 * the same four filters, so the grid and its total describe the same rows. Several actions catch
 * failures, turn them into an ErrorModel and pass it to ErrorController.AddError. The email action
 * hands its work to the SendEmail model class and returns JSON.
 */
using ParkingSystem.Models;
using System;
using System.Collections.Generic;
using System.Configuration;

using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net.Mail;
using System.Web;
using System.Web.Mvc;

namespace ParkingSystem.Controllers
{
    /// <summary>
    /// MVC creates a new controller instance for each request, so the fields below hold values only
    /// for the request that set them. Nothing copied from the session survives into the next
    /// request.
    /// </summary>
    public class VehicleReportController : Controller
    {
        SqlCommand DeviceCommand;
        /// <summary>
        /// Read from the DBConnection entry in the application config when the controller is
        /// constructed. Every query in this class opens its own SqlConnection with this string, so
        /// the entry must exist before any action can run.
        /// </summary>
        string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();
        SqlDataReader dr;
        /// <summary>
        /// Per-request copies of session values, filled at the top of the actions that pass the
        /// session check and read later in the same action, for example by SendEmail.
        /// </summary>
        int Result, UserId, SiteID;
        string result, UserName, SiteName, Designation;
        /// <summary>
        /// Mail account settings that GETCredentials fills from the database. They keep their
        /// default null values until that method runs and finds a row.
        /// </summary>
        private string DevEmail, DevPassword;
        private string DevPort, DevHost;

        // GET: VehicleReport
        public ActionResult Index()
        {
            // The branch is taken when at least one of the five session keys is set. The following
            // lines then read UserName, UserID, SiteID and SiteName from the session into the
            // instance fields.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                UserName = Session["UserName"].ToString();
                UserId = Convert.ToInt32(Session["UserID"]);
                SiteID = Convert.ToInt32(Session["SiteID"]);
                SiteName = Session["SiteName"].ToString();
                return View();
            }
            else
            {
                // With no session values the user is sent to the LogIn action of
                // UserLoginController, which is the same fallback the other actions use.
                return RedirectToAction("LogIn", "UserLogin");
            }

        }
        /// <summary>
        /// Builds the site dropdown source. It runs SP_GetSiteName with no parameters and maps each
        /// row's Site_ID and Site_Name into a ReportModel, keeping the order of rows the procedure
        /// returns.
        /// </summary>
        private List<ReportModel> BindSiteDetails()
        {
            using (SqlConnection sqlCon = new SqlConnection(strconnect))
            {
                List<ReportModel> RModel = new List<ReportModel>();
                SqlCommand sqlCmd = new SqlCommand("SP_GetSiteName", sqlCon);
                sqlCmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sda = new SqlDataAdapter(sqlCmd);
                DataTable dtbl = new DataTable();
                sqlCon.Open();
                sda.Fill(dtbl);
                for (int i = 0; i < dtbl.Rows.Count; i++)
                {
                    ReportModel Report = new ReportModel();
                    // Site_ID goes through ToString before Convert.ToInt32. A DBNull value would
                    // become an empty string here, and converting that would throw a
                    // FormatException, so the procedure must return a non-null numeric ID for each
                    // row.
                    Report.Site_ID = Convert.ToInt32(dtbl.Rows[i]["Site_ID"].ToString());
                    Report.SiteName = (dtbl.Rows[i]["Site_Name"].ToString());
                    RModel.Add(Report);
                }
                // The using block also disposes the connection, so it is released even when Fill
                // throws before this Close is reached.
                sqlCon.Close();
                return RModel;
            }
        }
        /// <summary>
        /// Site-filtered overload, used only by PartialVehicleReport. It passes SiteName to
        /// sp_GetVehiclesTypes and reads the Veh_Type_Id and Vehicle_Type columns into
        /// VehicleReport objects, so its column names and result type differ from the parameterless
        /// overload.
        /// </summary>
        private List<VehicleReport> BindVehiclesTypes(string SiteName)
        {
            using (SqlConnection sqlCon = new SqlConnection(strconnect))
            {
                List<VehicleReport> RModel = new List<VehicleReport>();
                SqlCommand sqlCmd = new SqlCommand("sp_GetVehiclesTypes", sqlCon);
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Parameters.AddWithValue("@SiteName", SiteName);
                SqlDataAdapter sda = new SqlDataAdapter(sqlCmd);
                DataTable dtbl = new DataTable();
                sqlCon.Open();
                sda.Fill(dtbl);
                for (int i = 0; i < dtbl.Rows.Count; i++)
                {
                    VehicleReport Report = new VehicleReport();
                    Report.VehicesTypes_ID = Convert.ToInt32(dtbl.Rows[i]["Veh_Type_Id"].ToString());
                    Report.Vehicle_Type = (dtbl.Rows[i]["Vehicle_Type"].ToString());
                    RModel.Add(Report);
                }
                sqlCon.Close();
                return RModel;
            }
        }
        /// <summary>
        /// Unfiltered overload used by the full-page actions. It calls SP_GetvehiclesTypesName and
        /// reads the ID and Vehicles_Type columns into ReportModel objects.
        /// </summary>
        private List<ReportModel> BindVehiclesTypes()
        {
            using (SqlConnection sqlCon = new SqlConnection(strconnect))
            {
                List<ReportModel> RModel = new List<ReportModel>();
                SqlCommand sqlCmd = new SqlCommand("SP_GetvehiclesTypesName", sqlCon);
                sqlCmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sda = new SqlDataAdapter(sqlCmd);
                DataTable dtbl = new DataTable();
                sqlCon.Open();
                sda.Fill(dtbl);
                for (int i = 0; i < dtbl.Rows.Count; i++)
                {
                    ReportModel Report = new ReportModel();
                    Report.VehicesTypes_ID = Convert.ToInt32(dtbl.Rows[i]["ID"].ToString());
                    Report.Vehicle_Type = (dtbl.Rows[i]["Vehicles_Type"].ToString());
                    RModel.Add(Report);
                }
                sqlCon.Close();
                return RModel;
            }
        }


        /// <summary>
        /// view all vehicle report
        /// </summary>
        public List<VehicleReport> ViewAllVehicleReport()
        {

            // The four search parameters below come from a newly constructed VehicleReport, so
            // they carry only that type's default property values and never anything the user
            // entered. The result is whatever SP_GetVehicleReports returns for those defaults.
            VehicleReport vm = new VehicleReport();
            List<VehicleReport> VehicleReportlist = new List<VehicleReport>();
            using (SqlConnection sqlCon = new SqlConnection(strconnect))
            {
                SqlCommand sqlCmd = new SqlCommand("SP_GetVehicleReports", sqlCon);
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Parameters.AddWithValue("@SearchBySiteName", vm.SiteName);
                sqlCmd.Parameters.AddWithValue("@SearchVehicleType", vm.Vehicle_Type);
                sqlCmd.Parameters.AddWithValue("@VehicleNumber", vm.Vehicle_Number);
                sqlCmd.Parameters.AddWithValue("@SearchByDate", vm.Date);

                SqlDataAdapter sda = new SqlDataAdapter(sqlCmd);
                DataTable dtbl = new DataTable();
                sqlCon.Open();
                // Fill loads the whole result into the disconnected DataTable, so the connection
                // can be closed before the rows are mapped.
                sda.Fill(dtbl);
                sqlCon.Close();
                foreach (DataRow dataRow in dtbl.Rows)
                {
                    // Convert.ToString turns a DBNull column into an empty string, so a vehicle
                    // with no OutTime yet shows "" rather than failing. Convert.ToInt32 on a
                    // DBNull Site_ID would throw an InvalidCastException instead.
                    VehicleReportlist.Add(new VehicleReport
                    {
                        Site_ID = Convert.ToInt32(dataRow["Site_ID"]),
                        SiteName = Convert.ToString(dataRow["Site_Name"]),
                        Vehicle_Number = Convert.ToString(dataRow["Vehicle_No"]),
                        Vehicle_Type = Convert.ToString(dataRow["Vehicles_Type"]),
                        Charge_Type = Convert.ToString(dataRow["SiteTypename"]),
                        InTime = Convert.ToString(dataRow["InTime"]),
                        OutTime = Convert.ToString(dataRow["OutTime"]),
                        Amount = Convert.ToString(dataRow["ParkingAmount"]),
                    });
                }
                // Returns an empty list when the procedure yields no rows, and the views then show
                // an empty grid.
                return VehicleReportlist;
            }
        }
        /// <summary>
        /// All Site Report
        /// </summary>
        [HttpGet]
        public List<VehicleReport> AllListVehicle()
        {
            // Loads every report row with SP_GetVehicleReportsAll. It also sets
            // ViewBag.TotalAmount as a side effect, so calling it from ViewVehicleReport puts the
            // total into that view's ViewBag as well.
            List<VehicleReport> VehicleReportlistAll = new List<VehicleReport>();
            using (SqlConnection sqlCon = new SqlConnection(strconnect))
            {
                SqlCommand sqlCmd = new SqlCommand("SP_GetVehicleReportsAll", sqlCon);
                sqlCmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sda = new SqlDataAdapter(sqlCmd);
                DataTable dtbl = new DataTable();
                sqlCon.Open();
                sda.Fill(dtbl);
                sqlCon.Close();
                foreach (DataRow dataRow in dtbl.Rows)
                {
                    VehicleReportlistAll.Add(new VehicleReport
                    {
                        Site_ID = Convert.ToInt32(dataRow["Site_ID"]),
                        SiteName = Convert.ToString(dataRow["Site_Name"]),
                        Vehicle_Number = Convert.ToString(dataRow["Vehicle_No"]),
                        Vehicle_Type = Convert.ToString(dataRow["Vehicles_Type"]),
                        Charge_Type = Convert.ToString(dataRow["SiteTypename"]),
                        InTime = Convert.ToString(dataRow["InTime"]),
                        OutTime = Convert.ToString(dataRow["OutTime"]),
                        Amount = Convert.ToString(dataRow["ParkingAmount"]),
                    });
                }
            }
            // A second, separate connection fetches the grand total once the row query has
            // finished and its connection has been disposed.
            using (SqlConnection sqlCons = new SqlConnection(strconnect))
            {
                SqlCommand sqlCmds = new SqlCommand("SP_GetTotalAmountVehicleReport", sqlCons);
                sqlCmds.CommandType = CommandType.StoredProcedure;
                // The fixed value "All Site" is passed as the site filter so that the total
                // procedure covers the same scope as the unfiltered row list above.
                string SearchBySiteName = "All Site";
                sqlCmds.Parameters.AddWithValue("@SearchBySiteName", SearchBySiteName);
                SqlDataAdapter sdas = new SqlDataAdapter(sqlCmds);
                DataTable dtbls = new DataTable();
                sqlCons.Open();
                sdas.Fill(dtbls);
                sqlCons.Close();
                // Only the first row's ParkAmount is used. If the procedure returns no rows,
                // TotalAmount stays unset and the view receives no total.
                if (dtbls.Rows.Count > 0)
                {
                    ViewBag.TotalAmount = dtbls.Rows[0]["ParkAmount"].ToString();
                }
            }

            return VehicleReportlistAll;
        }

        /// <summary>
        /// view vehicle report
        /// </summary>
        [HttpGet]
        public ActionResult ViewVehicleReport()
        {
            // Any exception raised by the binds or queries below is logged through
            // ErrorController, and the plain view is then returned without data.
            try
            {


                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    VehicleReportController objvm = new VehicleReportController();
                    // Clears posted values from ModelState so that form helpers in the view render
                    // empty or model values instead of echoing an earlier submission.
                    ModelState.Clear();
                    ViewBag.SiteNameList = BindSiteDetails();
                    ViewBag.VehicleTypeList = BindVehiclesTypes();
                    // Runs last so the dropdown lists are already in ViewBag. This call adds both
                    // the row list and TotalAmount.
                    ViewBag.VehicleReportlistAll = AllListVehicle();
                    return View();
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }

            }
            catch (Exception e)
            {
                // The handler below is repeated in each try/catch action. It builds an ErrorModel
                // from the exception's message, its type name and one stack frame, tags it with
                // the session user name, and passes it to ErrorController.AddError.
                UserName = Session["UserName"].ToString();
                string getErrorMessage = e.Message;
                var st = new StackTrace(e, true);
                // In an exception's stack trace the last frame is the outermost method the
                // exception passed through, here the action that caught it. The file name and line
                // number come from debug symbols and are empty or 0 when none are present.
                var frame = st.GetFrame(st.FrameCount - 1);
                var path = frame.GetFileName();
                var MethodEvent = frame.GetMethod().ToString();
                var ErrorLine = frame.GetFileLineNumber();
                string ErrType = e.GetType().Name;
                ErrorController errorController = new ErrorController();
                ErrorModel errorVM = new ErrorModel();
                errorVM.ErrorLine = ErrorLine;
                errorVM.ErrorMessage = getErrorMessage;
                errorVM.ErrorMethodEvent = MethodEvent;
                errorVM.ErrorPath = path;
                errorVM.ErrorType = ErrType;
                errorVM.ErrUserName = UserName;
                errorController.AddError(errorVM);
                // After logging, the action's default view is rendered. ViewBag holds only
                // whatever was set before the exception was thrown.
                return View();

            }
        }

        /// <summary>
        /// search vehicle report
        /// </summary>
        [HttpGet]
        public ActionResult SearchVehicleReport()
        {
            try
            {


                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    // Only the designation "Admin" may search. Any other value is redirected to
                    // login, and a null Designation would throw at ToString, which sends control
                    // to the catch block.
                    if (Session["Designation"].ToString() == "Admin")
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        ViewBag.VehicleReportlist1 = ViewAllVehicleReport();
                        ViewBag.VehicleTypeList = BindVehiclesTypes();
                        ViewBag.SiteNameList = BindSiteDetails();
                        // The redirect starts a new request, and ViewVehicleReport then rebuilds
                        // its own lists and total from the unfiltered data.
                        return RedirectToAction("ViewVehicleReport");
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
            catch (Exception e)
            {
                // Same logging path as in ViewVehicleReport, with the frame taken from this
                // action's exception.
                UserName = Session["UserName"].ToString();
                string getErrorMessage = e.Message;
                var st = new StackTrace(e, true);
                var frame = st.GetFrame(st.FrameCount - 1);
                var path = frame.GetFileName();
                var MethodEvent = frame.GetMethod().ToString();
                var ErrorLine = frame.GetFileLineNumber();
                string ErrType = e.GetType().Name;
                ErrorController errorController = new ErrorController();
                ErrorModel errorVM = new ErrorModel();
                errorVM.ErrorLine = ErrorLine;
                errorVM.ErrorMessage = getErrorMessage;
                errorVM.ErrorMethodEvent = MethodEvent;
                errorVM.ErrorPath = path;
                errorVM.ErrorType = ErrType;
                errorVM.ErrUserName = UserName;
                errorController.AddError(errorVM);
                return View();

            }
        }

        /// <summary>
        /// check search
        /// </summary>
        /// <param name="vh1"></param>
        [HttpPost]
        public ActionResult SearchVehicleReport(VehicleReport vh1)
        {
            try
            {


                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    // Convert.ToString turns a missing Designation into an empty string, so it
                    // fails the Admin test and the user goes to login instead of hitting an
                    // exception.
                    if (Convert.ToString(Session["Designation"]) != "Admin")
                    {
                        return RedirectToAction("LogIn", "UserLogin");
                    }
                    List<VehicleReport> VehicleReportlist = new List<VehicleReport>();
                    using (SqlConnection sqlCon = new SqlConnection(strconnect))
                    {
                        // Runs SP_GetVehicleReports with the site, vehicle type, vehicle number
                        // and date taken from the posted form model.
                        SqlCommand sqlCmd = new SqlCommand("SP_GetVehicleReports", sqlCon);
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.AddWithValue("@SearchBySiteName", vh1.SiteName);
                        sqlCmd.Parameters.AddWithValue("@SearchVehicleType", vh1.Vehicle_Type);
                        sqlCmd.Parameters.AddWithValue("@VehicleNumber", vh1.Vehicle_Number);
                        sqlCmd.Parameters.AddWithValue("@SearchByDate", vh1.Date);
                        SqlDataAdapter sda = new SqlDataAdapter(sqlCmd);
                        DataTable dtbl = new DataTable();
                        sqlCon.Open();
                        sda.Fill(dtbl);
                        sqlCon.Close();
                        foreach (DataRow dataRow in dtbl.Rows)
                        {
                            VehicleReportlist.Add(new VehicleReport
                            {
                                Site_ID = Convert.ToInt32(dataRow["Site_ID"]),
                                SiteName = Convert.ToString(dataRow["Site_Name"]),
                                Vehicle_Number = Convert.ToString(dataRow["Vehicle_No"]),
                                Vehicle_Type = Convert.ToString(dataRow["Vehicles_Type"]),
                                Charge_Type = Convert.ToString(dataRow["SiteTypename"]),
                                InTime = Convert.ToString(dataRow["InTime"]),
                                OutTime = Convert.ToString(dataRow["OutTime"]),
                                Amount = Convert.ToString(dataRow["ParkingAmount"]),
                            });
                        }
                        // The dropdown lists are reloaded on each post because ViewBag does not
                        // persist between requests, and the re-rendered view still needs its
                        // selects.
                        ViewBag.VehicleReportlist1 = VehicleReportlist;
                        ViewBag.VehicleTypeList = BindVehiclesTypes();
                        ViewBag.SiteNameList = BindSiteDetails();
                    }
                    // Calls the total procedure with exactly the same four filter values as the
                    // row query, so TotalAmount sums the rows shown. For example, posting a site
                    // and a date gives the grid and the total for that site and date only.
                    using (SqlConnection sqlCons = new SqlConnection(strconnect))
                    {
                        SqlCommand sqlCmds = new SqlCommand("SP_GetTotalAmountVehicleReport", sqlCons);
                        sqlCmds.CommandType = CommandType.StoredProcedure;
                        sqlCmds.Parameters.AddWithValue("@SearchBySiteName", vh1.SiteName);
                        sqlCmds.Parameters.AddWithValue("@SearchVehicleType", vh1.Vehicle_Type);
                        sqlCmds.Parameters.AddWithValue("@VehicleNumber", vh1.Vehicle_Number);
                        sqlCmds.Parameters.AddWithValue("@SearchByDate", vh1.Date);
                        SqlDataAdapter sdas = new SqlDataAdapter(sqlCmds);
                        DataTable dtbls = new DataTable();
                        sqlCons.Open();
                        sdas.Fill(dtbls);
                        sqlCons.Close();
                        // When no total row comes back, TotalAmount is left unset and the view has
                        // no amount to show.
                        if (dtbls.Rows.Count > 0)
                        {
                            ViewBag.TotalAmount = dtbls.Rows[0]["ParkAmount"].ToString();
                        }
                    }
                    // Renders the ViewVehicleReport view directly instead of redirecting, which
                    // keeps the filtered ViewBag data for this response.
                    return View("ViewVehicleReport");
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }

            }
            catch (Exception e)
            {
                // Same exception logging as the other actions; the posted filters are not recorded
                // in the ErrorModel.
                UserName = Session["UserName"].ToString();
                string getErrorMessage = e.Message;
                var st = new StackTrace(e, true);
                var frame = st.GetFrame(st.FrameCount - 1);
                var path = frame.GetFileName();
                var MethodEvent = frame.GetMethod().ToString();
                var ErrorLine = frame.GetFileLineNumber();
                string ErrType = e.GetType().Name;
                ErrorController errorController = new ErrorController();
                ErrorModel errorVM = new ErrorModel();
                errorVM.ErrorLine = ErrorLine;
                errorVM.ErrorMessage = getErrorMessage;
                errorVM.ErrorMethodEvent = MethodEvent;
                errorVM.ErrorPath = path;
                errorVM.ErrorType = ErrType;
                errorVM.ErrUserName = UserName;
                errorController.AddError(errorVM);
                return View();

            }
        }

        /// <summary>
        /// search partialview
        /// </summary>
        [HttpGet]
        public ActionResult SearchPartialVehicleReport()
        {
            try
            {


                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    // Same Admin-only test as the GET search above. A null Designation throws here
                    // and is handled by the catch block.
                    if (Session["Designation"].ToString() == "Admin")
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        ViewBag.VehicleReportlist1 = ViewAllVehicleReport();
                        ViewBag.VehicleTypeList = BindVehiclesTypes();
                        ViewBag.SiteNameList = BindSiteDetails();
                        ModelState.Clear();
                        // Redirects without route values, so PartialVehicleReport's Sitename
                        // parameter binds as null and its vehicle types are queried with a null
                        // site name.
                        return RedirectToAction("PartialVehicleReport");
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
            catch (Exception e)
            {
                UserName = Session["UserName"].ToString();
                string getErrorMessage = e.Message;
                var st = new StackTrace(e, true);
                var frame = st.GetFrame(st.FrameCount - 1);
                var path = frame.GetFileName();
                var MethodEvent = frame.GetMethod().ToString();
                var ErrorLine = frame.GetFileLineNumber();
                string ErrType = e.GetType().Name;
                ErrorController errorController = new ErrorController();
                ErrorModel errorVM = new ErrorModel();
                errorVM.ErrorLine = ErrorLine;
                errorVM.ErrorMessage = getErrorMessage;
                errorVM.ErrorMethodEvent = MethodEvent;
                errorVM.ErrorPath = path;
                errorVM.ErrorType = ErrType;
                errorVM.ErrUserName = UserName;
                errorController.AddError(errorVM);
                return View();

            }
        }
        /// <summary>
        /// Mirrors the full-page search post with the same Admin check, the same filtered row query
        /// and the same matching total query. The only difference is that it renders the
        /// _PartialVehicleReport view.
        /// </summary>
        [HttpPost]
        public ActionResult SearchPartialVehicleReport(VehicleReport vh1)
        {

            try
            {


                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    if (Convert.ToString(Session["Designation"]) != "Admin")
                    {
                        return RedirectToAction("LogIn", "UserLogin");
                    }
                    // New list for this request, filled from SP_GetVehicleReports with the posted
                    // filters and stored in ViewBag as VehicleReportlist1.
                    List<VehicleReport> VehicleReportlist = new List<VehicleReport>();
                    using (SqlConnection sqlCon = new SqlConnection(strconnect))
                    {
                        SqlCommand sqlCmd = new SqlCommand("SP_GetVehicleReports", sqlCon);
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.AddWithValue("@SearchBySiteName", vh1.SiteName);
                        sqlCmd.Parameters.AddWithValue("@SearchVehicleType", vh1.Vehicle_Type);
                        sqlCmd.Parameters.AddWithValue("@VehicleNumber", vh1.Vehicle_Number);
                        sqlCmd.Parameters.AddWithValue("@SearchByDate", vh1.Date);
                        SqlDataAdapter sda = new SqlDataAdapter(sqlCmd);
                        DataTable dtbl = new DataTable();
                        sqlCon.Open();
                        sda.Fill(dtbl);
                        sqlCon.Close();
                        foreach (DataRow dataRow in dtbl.Rows)
                        {
                            VehicleReportlist.Add(new VehicleReport
                            {
                                Site_ID = Convert.ToInt32(dataRow["Site_ID"]),
                                SiteName = Convert.ToString(dataRow["Site_Name"]),
                                Vehicle_Number = Convert.ToString(dataRow["Vehicle_No"]),
                                Vehicle_Type = Convert.ToString(dataRow["Vehicles_Type"]),
                                Charge_Type = Convert.ToString(dataRow["SiteTypename"]),
                                InTime = Convert.ToString(dataRow["InTime"]),
                                OutTime = Convert.ToString(dataRow["OutTime"]),
                                Amount = Convert.ToString(dataRow["ParkingAmount"]),
                            });
                        }
                        ViewBag.VehicleReportlist1 = VehicleReportlist;
                        ViewBag.VehicleTypeList = BindVehiclesTypes();
                        ViewBag.SiteNameList = BindSiteDetails();
                    }
                    // The total query receives the same four posted filters as the row query, so
                    // the partial's total matches its rows.
                    using (SqlConnection sqlCons = new SqlConnection(strconnect))
                    {
                        SqlCommand sqlCmds = new SqlCommand("SP_GetTotalAmountVehicleReport", sqlCons);
                        sqlCmds.CommandType = CommandType.StoredProcedure;
                        sqlCmds.Parameters.AddWithValue("@SearchBySiteName", vh1.SiteName);
                        sqlCmds.Parameters.AddWithValue("@SearchVehicleType", vh1.Vehicle_Type);
                        sqlCmds.Parameters.AddWithValue("@VehicleNumber", vh1.Vehicle_Number);
                        sqlCmds.Parameters.AddWithValue("@SearchByDate", vh1.Date);
                        SqlDataAdapter sdas = new SqlDataAdapter(sqlCmds);
                        DataTable dtbls = new DataTable();
                        sqlCons.Open();
                        sdas.Fill(dtbls);
                        sqlCons.Close();
                        if (dtbls.Rows.Count > 0)
                        {
                            ViewBag.TotalAmount = dtbls.Rows[0]["ParkAmount"].ToString();
                        }
                    }
                    // Named explicitly because the action name differs from the view name.
                    return View("_PartialVehicleReport");
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }

            }
            catch (Exception e)
            {
                // Same exception logging path as the other actions.
                UserName = Session["UserName"].ToString();
                string getErrorMessage = e.Message;
                var st = new StackTrace(e, true);
                var frame = st.GetFrame(st.FrameCount - 1);
                var path = frame.GetFileName();
                var MethodEvent = frame.GetMethod().ToString();
                var ErrorLine = frame.GetFileLineNumber();
                string ErrType = e.GetType().Name;
                ErrorController errorController = new ErrorController();
                ErrorModel errorVM = new ErrorModel();
                errorVM.ErrorLine = ErrorLine;
                errorVM.ErrorMessage = getErrorMessage;
                errorVM.ErrorMethodEvent = MethodEvent;
                errorVM.ErrorPath = path;
                errorVM.ErrorType = ErrType;
                errorVM.ErrUserName = UserName;
                errorController.AddError(errorVM);
                return View();

            }
        }


        /// <summary>
        /// Returns the report partial for Admin users. The Sitename argument narrows only the
        /// vehicle-type list through the filtered BindVehiclesTypes overload, while the site list
        /// is unfiltered and the rows come from ViewAllVehicleReport.
        /// </summary>
        public PartialViewResult PartialVehicleReport(string Sitename)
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
                    // Uses the overload that returns VehicleReport items, so the partial's
                    // vehicle-type list has a different element type from the one the full page
                    // gets.
                    ViewBag.VehicleTypeList = BindVehiclesTypes(Sitename);
                    ViewBag.SiteNameList = BindSiteDetails();
                    ViewBag.VehicleReportlist1 = ViewAllVehicleReport();
                    return PartialView("_PartialVehicleReport");
                }
                else
                {                 
                    // A non-Admin user gets the ViewVehicleReport view rendered as a partial, with
                    // no ViewBag data set.
                    return PartialView("ViewVehicleReport");
                }
            }

            else
            {                
                // Requests without any of the session keys get the same ViewVehicleReport partial
                // as non-Admin users.
                return PartialView("ViewVehicleReport");
            }                
        }
        /// <summary>
        /// Clears any posted values and sends the browser back to the full report page, which
        /// reloads the unfiltered list and total.
        /// </summary>
        public ActionResult ClearVehicleReport()
        {
            ModelState.Clear();
            return RedirectToAction("ViewVehicleReport");
        }
        [HttpPost]
        public ActionResult ExportPDF(Screentable screendata)
        {
            return RedirectToAction("ViewVehicleReport");
        }
        /// <summary>
        /// send email
        /// </summary>
        /// <param name="VHR"></param>
        public JsonResult SendEmail(VehicleReport VHR)
        {
            // Lets Admin and Manager users send a report by email. The other cases, and any
            // exception, return JSON built from ViewVehicleReport's result.
            try
            {


                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    // Unlike the search actions, this one also allows Manager. A null Designation
                    // throws at ToString and goes to the catch block.
                    if ((Session["Designation"].ToString() == "Admin") || (Session["Designation"].ToString() == "Manager"))
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        if (ModelState != null)
                        {
                            ParkingSystem.Models.SendEmail sMail = new ParkingSystem.Models.SendEmail();
                            // SendEmail1 receives the posted report together with the user name,
                            // site name and designation just read from the session. Its return
                            // value is serialized to JSON, and AllowGet lets this response be
                            // returned to GET requests.
                            return Json(sMail.SendEmail1(VHR, UserName, SiteName, Designation), JsonRequestBehavior.AllowGet);
                        }
                        else
                        {
                            return Json(ViewVehicleReport());
                        }
                    }
                    else
                    {
                        // Users who are neither Admin nor Manager get the JSON form of the
                        // ViewVehicleReport result, and no mail is sent.
                        return Json(ViewVehicleReport());
                    }
                }
                else
                {
                    return Json(ViewVehicleReport());
                }
            }
            catch (Exception e)
            {
                // Logs the failure as the other actions do, then returns JSON from
                // ViewVehicleReport. That call can itself log another error if it fails.
                UserName = Session["UserName"].ToString();
                string getErrorMessage = e.Message;
                var st = new StackTrace(e, true);
                var frame = st.GetFrame(st.FrameCount - 1);
                var path = frame.GetFileName();
                var MethodEvent = frame.GetMethod().ToString();
                var ErrorLine = frame.GetFileLineNumber();
                string ErrType = e.GetType().Name;
                ErrorController errorController = new ErrorController();
                ErrorModel errorVM = new ErrorModel();
                errorVM.ErrorLine = ErrorLine;
                errorVM.ErrorMessage = getErrorMessage;
                errorVM.ErrorMethodEvent = MethodEvent;
                errorVM.ErrorPath = path;
                errorVM.ErrorType = ErrType;
                errorVM.ErrUserName = UserName;
                errorController.AddError(errorVM);
                return Json(ViewVehicleReport());
            }
        }

        /// <summary>
        /// get credentials
        /// </summary>
        public void GETCredentials()
        {
            // Loads mail settings by running SP_GetEmailCreadential and copying the first row's
            // email ID, password, host and port into the private Dev fields as strings.
            using (SqlConnection sqlCon = new SqlConnection(strconnect))
            {
                SqlCommand sqlCmd = new SqlCommand("SP_GetEmailCreadential", sqlCon);
                sqlCmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sda = new SqlDataAdapter(sqlCmd);
                DataTable dtbl = new DataTable();               
                sqlCon.Open();
                sda.Fill(dtbl);
                // With no rows the four fields keep their earlier values, null on a new
                // controller. Rows after the first are ignored.
                if (dtbl.Rows.Count > 0)
                {
                    this.DevEmail = dtbl.Rows[0]["UserEmail_ID"].ToString();
                    this.DevPassword= dtbl.Rows[0]["Password"].ToString();
                    this.DevHost = dtbl.Rows[0]["Host"].ToString();
                    this.DevPort = dtbl.Rows[0]["PortNumber"].ToString();
                }                
                // Reached only when Fill succeeds. Otherwise the using block disposes the
                // connection as the exception propagates to the caller.
                sqlCon.Close();
            }
        }

    }
}
