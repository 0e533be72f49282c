/*
 * Manages vehicle types for an ASP.NET MVC parking site, listing, adding, editing and deleting
 * rows through stored procedures on the connection string named DBConnection. Each action first
 * checks the logged-in user's session and lets only the Admin and Manager designations reach the
 * data, sending anyone else to the UserLogin controller's LogIn action. Writes pass the session's
 * user name, site name and designation to the procedures along with the form values. The POST
 * actions catch any exception, build an ErrorModel from the exception's stack trace and hand it to
 * ErrorController.AddError before rendering the current view again.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web;
using System.Web.Mvc;
using ParkingSystem.Models;


namespace ParkingSystem.Controllers
{
    /// <summary>
    /// MVC creates a new controller for each request, so the fields below carry state only between
    /// the steps of one action, not from one request to the next.
    /// </summary>
    public class VehicleTypeController : Controller
    {
        /// <summary>
        /// Runs when the controller is constructed; if no DBConnection entry exists, the indexer
        /// gives null and ToString throws, so the controller cannot be created at all.
        /// </summary>
        string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        /// <summary>
        /// The add and delete actions share these two: each assigns a fresh connection and command
        /// here inside a using block, so the connection is disposed when that block ends.
        /// </summary>
        SqlCommand DeviceCommand;
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();
        /// <summary>
        /// Only the add action uses this reader, to pull the row returned by SP_SaveVehicleTypes;
        /// it is read to the end inside the connection's using block.
        /// </summary>
        SqlDataReader dr;
        /// <summary>
        /// Result is the parsed form of result, the text of the first column returned by the save
        /// procedure; the add action uses its sign to choose the message.
        /// </summary>
        int Result;
        int UserId; int SiteID;
        /// <summary>
        /// Copies of session values, refreshed at the start of each action that needs them and then
        /// passed to the stored procedures as the acting user, site and role.
        /// </summary>
        string result; string UserName; string SiteName; string Designation;
        /// <summary>
        /// Lets any user with a session in, whatever their designation, and shows the landing view.
        /// </summary>
        public ActionResult Index()
        {
            // The check passes when at least one of the five session keys is non-null; the reads
            // below then call ToString on each one, so the login step is expected to set all five
            // together.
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
                return RedirectToAction("LogIn", "UserLogin");
            }

        }
        /// <summary>
        /// Shows the full vehicle type list to Admin and Manager users.
        /// </summary>
        public ActionResult ViewVehicleType()
        {
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                // Admin and Manager follow identical paths; any other designation is sent back to
                // the login page even though the session exists.
                if (Session["Designation"].ToString() == ("Admin"))
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    // Clearing ModelState stops values that came in with this request from taking
                    // the place of the freshly loaded list when HTML helpers render the view.
                    ModelState.Clear();
                    return View(ViewALLVehicleType());
                }
                else if (Session["Designation"].ToString() == ("Manager"))
                {

                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    ModelState.Clear();
                    return View(ViewALLVehicleType());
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
        /// Loads every row from SP_ViewVehiclesTypes into a DataTable and maps each one to a
        /// VehicleType; an empty result gives an empty list, not null.
        /// </summary>
        public List<VehicleType> ViewALLVehicleType()
        {
            List<VehicleType> VehicleTypeList = new List<VehicleType>();
            using (SqlConnection conn = new SqlConnection(strconnect))
            {
                SqlCommand cmd = new SqlCommand("SP_ViewVehiclesTypes", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter DA = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                // Fill would open and close a closed connection by itself; here the code opens and
                // closes it explicitly, and the using block still disposes it if Fill throws.
                conn.Open();
                DA.Fill(dt);
                conn.Close();
                foreach (DataRow dr in dt.Rows)
                {
                    // The Status column is read twice: Status1 holds it as a bool and Status holds
                    // its text, so a true value gives Status1 = true and Status = "True".
                    // Convert.ToString turns a DBNull Description into an empty string.
                    VehicleTypeList.Add(new VehicleType
                    {
                        VehicleType_ID = Convert.ToInt32(dr["ID"]),
                        Vehicles_Type = Convert.ToString(dr["Vehicles_Type"]),
                        Description = Convert.ToString(dr["Description"]),
                        Status1 = Convert.ToBoolean(dr["Status"]),
                        Status = Convert.ToString(dr["Status"]),

                    });

                }
                return VehicleTypeList;
            }
        }
        /// <summary>
        /// Shows the empty add form to Admin and Manager users, with the same session gate as the
        /// list.
        /// </summary>
        public ActionResult AddVehicleType()
        {
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                if (Session["Designation"].ToString() == ("Admin"))
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    ModelState.Clear();
                    return View();
                }
                else if (Session["Designation"].ToString() == ("Manager"))
                {

                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    ModelState.Clear();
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
        /// <summary>
        /// Saves a new vehicle type. The Admin and Manager branches run the same procedure with the
        /// same parameters.
        /// </summary>
        [HttpPost]
        public ActionResult AddVehicleType(VehicleType VehicleType)
        {
            // A signed-out session is redirected before the try block, so it never reaches the
            // error logging below, which itself reads the user name from session.
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {
                if (Session["Designation"].ToString() == ("Admin"))
                {
                    // When validation fails nothing is saved and the same view comes back, showing
                    // the validation errors next to the posted values.
                    if (ModelState.IsValid)
                    {

                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // Reassigns the shared DeviceCon field; the using block disposes it when
                        // this branch ends, also when an exception is thrown.
                        using (DeviceCon = new SqlConnection(strconnect))
                        {
                            DeviceCommand = new SqlCommand("SP_SaveVehicleTypes", DeviceCon);

                            DeviceCommand.Connection = DeviceCon;

                            DeviceCommand.CommandType = System.Data.CommandType.StoredProcedure;
                            DeviceCommand.Parameters.AddWithValue("@Vehicle_Type", VehicleType.Vehicles_Type);
                            DeviceCommand.Parameters.AddWithValue("@Description", VehicleType.Description);

                            // The creating user, site and designation come from the session copies
                            // above, not from the posted model.
                            DeviceCommand.Parameters.AddWithValue("@CreatedBy", UserName);
                            DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                            DeviceCommand.Parameters.AddWithValue("@Designation", Designation);

                            DeviceCon.Open();

                            // The procedure is expected to return rows whose first column is a
                            // number; the loop keeps the value from the last row, so with rows "1"
                            // then "0", result ends as "0".
                            dr = DeviceCommand.ExecuteReader();
                            while (dr.Read())
                            {
                                result = dr[0].ToString();
                            }
                            // If the procedure returns no rows, result is still null and int.Parse
                            // throws, which lands in the catch block and logs the error. Example:
                            // a returned 1 gives the success message; 0 or a negative value gives
                            // the already-available message.
                            Result = int.Parse(result);
                            if (Result > 0)
                            {

                                ViewBag.Message = "VehicleType Details Save Successfully";

                                // Clearing the model state only on success empties the form for
                                // the next entry; after a duplicate the typed values stay in the
                                // form.
                                ModelState.Clear();
                            }
                            else
                            {
                                ViewBag.Message = "VehicleType Details Details already Available";


                            }
                            DeviceCon.Close();
                        }
                    }
                    // The add form is rendered again in every case, and ViewBag.Message is set
                    // only when the model was valid and the procedure returned a row.
                    return View();
                }
                else if (Session["Designation"].ToString() == ("Manager"))
                {
                    // Same steps as the Admin branch above, with the same procedure and
                    // parameters.
                    if (ModelState.IsValid)
                    {

                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        using (DeviceCon = new SqlConnection(strconnect))
                        {
                            DeviceCommand = new SqlCommand("SP_SaveVehicleTypes", DeviceCon);

                            DeviceCommand.Connection = DeviceCon;

                            DeviceCommand.CommandType = System.Data.CommandType.StoredProcedure;
                            DeviceCommand.Parameters.AddWithValue("@Vehicle_Type", VehicleType.Vehicles_Type);
                            DeviceCommand.Parameters.AddWithValue("@Description", VehicleType.Description);

                            DeviceCommand.Parameters.AddWithValue("@CreatedBy", UserName);
                            DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                            DeviceCommand.Parameters.AddWithValue("@Designation", Designation);

                            DeviceCon.Open();

                            dr = DeviceCommand.ExecuteReader();
                            while (dr.Read())
                            {
                                result = dr[0].ToString();
                            }
                            Result = int.Parse(result);
                            if (Result > 0)
                            {

                                ViewBag.Message = "VehicleType Details Save Successfully";

                                ModelState.Clear();
                            }
                            else
                            {
                                ViewBag.Message = "VehicleType Details Details already Available";


                            }
                            DeviceCon.Close();
                        }
                    }
                    return View();
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }
            }
            catch (Exception ex)
            {
                // Reads the user name straight from session, because the failure may have happened
                // before the field was set.
                UserName = Session["UserName"].ToString();
                var SecondmessageD = ex.Message;
                // Passing true asks for file and line information, which exists only when
                // debugging symbols are deployed; without them FileName is null and ErrorLine is
                // 0.
                StackTrace st = new StackTrace(ex, true);
                // The last frame of an exception's trace is the outermost method it passed through
                // on its way to this catch, which here is this action itself, not the place the
                // exception was thrown.
                StackFrame sf = st.GetFrame(st.FrameCount - 1);
                string FileName = sf.GetFileName();
                string MethodName = sf.GetMethod().ToString();
                int ErrorLine = sf.GetFileLineNumber();
                string ErrorType = ex.GetType().Name;
                // ErrorController is created directly, not through MVC routing, and its AddError
                // method is called as a plain method to store the record.
                ErrorController ErrorLog = new ErrorController();
                ErrorModel Error = new ErrorModel
                {
                    ErrorLine = ErrorLine,
                    ErrorMessage = SecondmessageD,
                    ErrorMethodEvent = MethodName,
                    ErrorPath = FileName,
                    ErrorType = ErrorType,
                    ErrUserName = UserName
                };
                ErrorLog.AddError(Error);
                // After logging, the add view is returned without a model.
                return View();
            }
        }



        /// <summary>
        /// Sends a signed-in Admin or Manager from the add form back to the list; any other
        /// designation goes to login.
        /// </summary>
        [HttpGet]
        public ActionResult Clear()
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            if (Session["Designation"].ToString() == ("Admin") || Session["Designation"].ToString() == ("Manager"))
            {
                ModelState.Clear();
                return RedirectToAction("ViewVehicleType");
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }

        }

        /// <summary>
        /// Loads one vehicle type by id for the edit form. If the procedure returns no row, the
        /// view gets a new VehicleType with ID 0 and null text fields.
        /// </summary>
        public ActionResult EditVehicleType(int id)
        {
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                if (Session["Designation"].ToString() == ("Admin") || Session["Designation"].ToString() == ("Manager"))
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteID = Convert.ToInt32(Session["SiteID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();


                    VehicleType vehicleType = new VehicleType();
                    using (SqlConnection conn = new SqlConnection(strconnect))
                    {
                        SqlCommand cmd = new SqlCommand("SP_GetVehiclesTypesByID", conn);
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlDataAdapter DA = new SqlDataAdapter(cmd);
                        // The parameter is added after the adapter is built; this works because
                        // the adapter holds the same command object and reads its parameters only
                        // when Fill runs.
                        cmd.Parameters.AddWithValue("@ID", id);

                        DataTable dt = new DataTable();
                        conn.Open();
                        DA.Fill(dt);
                        if (dt.Rows.Count > 0)
                        {
                            vehicleType.Vehicles_Type = dt.Rows[0]["Vehicles_Type"].ToString();
                            vehicleType.VehicleType_ID = Convert.ToInt32(dt.Rows[0]["ID"].ToString());
                            vehicleType.Description = dt.Rows[0]["Description"].ToString();
                            // Only the text form of Status is filled here, so Status1 stays false
                            // in the edit model whatever the stored status is.
                            vehicleType.Status = dt.Rows[0]["Status"].ToString();
                        }
                        conn.Close();
                    }
                    return View(vehicleType);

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
        /// Updates the vehicle type whose id comes from the route, using the posted type name and
        /// description plus the session's user, site and designation.
        /// </summary>
        [HttpPost]
        public ActionResult EditVehicleType(int id, VehicleType VehicleType)
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {

                if (Session["Designation"].ToString() == ("Admin") || Session["Designation"].ToString() == ("Manager"))
                {
                    UserName = Session["UserName"].ToString();
                    UserId = Convert.ToInt32(Session["UserID"]);
                    SiteName = Session["SiteName"].ToString();
                    Designation = Session["Designation"].ToString();
                    if (ModelState.IsValid)
                    {
                        using (SqlConnection conn = new SqlConnection(strconnect))
                        {
                            SqlCommand cmd = new SqlCommand("SP_UpdateVehicleType", conn);

                            cmd.Connection = conn;

                            cmd.CommandType = System.Data.CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@VehicleType_ID", id);
                            cmd.Parameters.AddWithValue("@Vehicle_Type", VehicleType.Vehicles_Type);
                            cmd.Parameters.AddWithValue("@Description", VehicleType.Description);
                            cmd.Parameters.AddWithValue("@updateby", UserName);
                            cmd.Parameters.AddWithValue("@SSitename", SiteName);
                            cmd.Parameters.AddWithValue("@Designation", Designation);

                            conn.Open();

                            // ExecuteNonQuery returns the number of affected rows, or -1 when the
                            // procedure reports no count, for example under SET NOCOUNT ON. Only a
                            // negative return redirects to the list here; a count such as 1 shows
                            // the not-updated message on the edit view.
                            var i = cmd.ExecuteNonQuery();
                            if (i < 0)
                            {
                                ViewBag.Message = "VehicleType Details Update Successfully";


                                // When the redirect is returned, the using block still disposes
                                // the connection, so the Close call below runs only on the
                                // not-updated path.
                                return RedirectToAction("ViewVehicleType");
                            }
                            else
                            {
                                ViewBag.Message = "VehicleType Details Not Update Successfully";

                            }
                            conn.Close();
                        }
                    }
                    // Reached when validation fails or the update returned a count of zero or
                    // more; the view gets no model, so its fields render from the posted values
                    // kept in model state.
                    return View();
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }


            }
            catch (Exception ex)
            {
                // Same logging steps as the add action, followed by the edit view without a model.
                UserName = Session["UserName"].ToString();
                var SecondmessageD = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                StackFrame sf = st.GetFrame(st.FrameCount - 1);
                string FileName = sf.GetFileName();
                string MethodName = sf.GetMethod().ToString();
                int ErrorLine = sf.GetFileLineNumber();
                string ErrorType = ex.GetType().Name;
                ErrorController ErrorLog = new ErrorController();
                ErrorModel Error = new ErrorModel
                {
                    ErrorLine = ErrorLine,
                    ErrorMessage = SecondmessageD,
                    ErrorMethodEvent = MethodName,
                    ErrorPath = FileName,
                    ErrorType = ErrorType,
                    ErrUserName = UserName
                };
                ErrorLog.AddError(Error);
                return View();
            }




        }

        /// <summary>
        /// Same role check as Clear; sends Admin and Manager from the edit form back to the list.
        /// </summary>
        public ActionResult ClearEdit()
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            if (Session["Designation"].ToString() == ("Admin") || Session["Designation"].ToString() == ("Manager"))
            {
                ModelState.Clear();
                return RedirectToAction("ViewVehicleType");
            }
            else
            {
                return RedirectToAction("LogIn", "UserLogin");
            }


        }

        /// <summary>
        /// Requires a POST whose form carries the anti-forgery token issued with the page; the
        /// filter rejects requests without it before this body runs.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteVehicleType(int id)
        {
            if (Session["Designation"] == null) return RedirectToAction("LogIn", "UserLogin");
            try
            {
                if (Session["Designation"].ToString() == ("Admin") || Session["Designation"].ToString() == ("Manager"))
                {
                    // Nothing is deleted when model binding reported errors; the redirect to the
                    // list happens in either case.
                    if (ModelState.IsValid)
                    {
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        using (DeviceCon = new SqlConnection(strconnect))
                        {
                            DeviceCommand = new SqlCommand("SP_DeleteVehicleType", DeviceCon);

                            DeviceCommand.Connection = DeviceCon;

                            DeviceCommand.CommandType = System.Data.CommandType.StoredProcedure;
                            // The procedure gets the target id and the acting user, site and
                            // designation; no posted model is involved.
                            DeviceCommand.Parameters.AddWithValue("@VehicleType_ID", id);
                            DeviceCommand.Parameters.AddWithValue("@updateby", UserName);
                            DeviceCommand.Parameters.AddWithValue("@SSitename", SiteName);
                            DeviceCommand.Parameters.AddWithValue("@Designation", Designation);
                            DeviceCon.Open();

                            // The returned row count is not inspected, so the message below is set
                            // after any run that does not throw, whether or not a row matched the
                            // id.
                            DeviceCommand.ExecuteNonQuery();
                            DeviceCon.Close();
                            ViewBag.Message = "Vehicle Type Details Delete Successfully";

                            ModelState.Clear();
                            
                        }
                    }
                    // Every outcome that does not throw ends on the list page, which reloads from
                    // the database.
                    return RedirectToAction("ViewVehicleType");
                }
                else
                {
                    return RedirectToAction("LogIn", "UserLogin");
                }


            }
            catch (Exception ex)
            {
                // Same logging steps as the add action; afterwards it renders the view named after
                // this action instead of going back to the list.
                UserName = Session["UserName"].ToString();
                var SecondmessageD = ex.Message;
                StackTrace st = new StackTrace(ex, true);
                StackFrame sf = st.GetFrame(st.FrameCount - 1);
                string FileName = sf.GetFileName();
                string MethodName = sf.GetMethod().ToString();
                int ErrorLine = sf.GetFileLineNumber();
                string ErrorType = ex.GetType().Name;
                ErrorController ErrorLog = new ErrorController();
                ErrorModel Error = new ErrorModel
                {
                    ErrorLine = ErrorLine,
                    ErrorMessage = SecondmessageD,
                    ErrorMethodEvent = MethodName,
                    ErrorPath = FileName,
                    ErrorType = ErrorType,
                    ErrUserName = UserName
                };
                ErrorLog.AddError(Error);
                return View();
            }




        }
    }
}
