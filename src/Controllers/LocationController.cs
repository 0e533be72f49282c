/*
 * Serves the admin pages that maintain a location hierarchy of states, districts, cities and
 * areas, each with a list page and JSON endpoints to fill dropdowns, fetch one record, and add,
 * update and delete records. Each action reads the login values from Session. All actions except
 * Index also require the Designation "Admin" or "Manager". Sessions that fail these checks end at
 * the UserLogin LogIn action, either directly or through a list action wrapped in JSON. The list
 * pages load their rows here by running a stored procedure into a DataTable and mapping each row
 * to a LocationModel. The other endpoints hand the work to LocationState, LocationDistrict,
 * LocationCity or LocationArea and return the results as JSON. Any exception is recorded through
 * ErrorController.AddError, using details from the exception's outermost stack frame and the
 * session user name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.SqlClient;
using ParkingSystem.Models;

namespace ParkingSystem.Controllers
{
    /// <summary>
    /// Each action repeats the same shape: a try block, a Session presence test, a Designation
    /// test, copying the session values into the fields below, one call, and a fallback that reruns
    /// the section's list action. The State, District, City and Area sections differ only in which
    /// helper class and stored procedure they use. The default MVC controller factory builds a new
    /// controller for each request, so nothing stored in the fields survives from one request to
    /// the next.
    /// </summary>
    public class LocationController : Controller
    {
      
        //Global Scope Variable
        SqlCommand DeviceCommand;
        SqlDataReader dr;
        int Result;
        int UserId;
        int SiteID;
        string result;
        /// <summary>
        /// UserName, SiteName and Designation are refilled from Session in each allowed branch. The
        /// add, update and delete calls pass them to the data classes as the acting user's details.
        /// Every catch block also reloads UserName so the error record names the user.
        /// </summary>
        string UserName;
        string SiteName;
        string Designation;
        //Global Scope Variable End

        //SqlConnection Config
        string strconnect = System.Configuration.ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        /// <summary>
        /// Both connections are created without a connection string. The three list helpers each
        /// declare their own local con inside a using block, and that local hides this field within
        /// those methods.
        /// </summary>
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();
        //SqlConnection Config

        //------------------//Location View Action For Index---------------------------------------------------------------------------

        // GET: Location
        public ActionResult Index()
        {
            // The test succeeds when at least one of the five keys is set. The reads below still
            // call ToString on UserName, SiteName and Designation, so those three values must be
            // present for the page to render. Only when all five are null does the request go to
            // the login page.
            if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
            {
                UserName = Session["UserName"].ToString();
                // Convert.ToInt32 on a Session object turns null into 0 and a boxed int or numeric
                // text such as "12" into 12. Text that is not a number throws a FormatException,
                // and Index has no catch block to handle it.
                UserId = Convert.ToInt32(Session["UserID"]);
                SiteID = Convert.ToInt32(Session["SiteID"]);
                SiteName = Session["SiteName"].ToString();
                Designation = Session["Designation"].ToString();
                // No model is passed, so the Index view renders with only its own markup and
                // whatever it requests later.
                return View();
            }
            else
            {
                // The redirect points at the LogIn action of UserLogin, which every location
                // action here uses as its exit for a missing or unqualified session.
                return RedirectToAction("LogIn", "UserLogin");
            }
        }
    
//------------------//Location View Action For Index---------------------------------------------------------------------------

//============================================================ ============================================================

 //---//============= //Start Location Sate Action  ====================================== //----------------------//---//

        //Get One Time Execution And Bind ViewState
        public ActionResult ViewState()
        {
            // The whole action sits inside try. A failure in the session reads or in the database
            // query is therefore logged and answered with the bare view, not an error page.
            try
            {
                // This is the same any-key-present test that Index uses. The Designation check
                // that follows calls ToString on Session["Designation"], so that key must be
                // present as well.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // This branch is reached only when Designation equals "Admin" or "Manager"
                        // exactly. The comparison uses string ==, which is ordinal and
                        // case-sensitive, so "admin" or "Admin " takes the redirect instead.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        LocationModel objState = new LocationModel();
                        // Clearing ModelState drops any posted values and validation errors.
                        // Without this, MVC HTML helpers would prefer those stale values over the
                        // freshly loaded list when rendering inputs.
                        ModelState.Clear();

                        // The view receives every row from SP_ViewState as a list of
                        // LocationModel. When the procedure returns no rows, the list is empty
                        // rather than null.
                        return View(ViewAllStatelist());

                    }
                    else
                    {
                        // A logged-in user whose Designation is neither Admin nor Manager is sent
                        // to the login page, the same as a missing session.
                        return RedirectToAction("LogIn", "UserLogin");
                    }

                }
                else
                {
                    // This is reached only when all five Session keys are null.
                    return RedirectToAction("LogIn", "UserLogin");
                }

            }
            catch (Exception ex)
            {
                // The user name is read again from Session so that the error record carries it,
                // even when the exception struck before the try block assigned the field.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                // Passing true asks for file and line details. These are filled only when debug
                // symbols are deployed; without them GetFileName returns null and
                // GetFileLineNumber returns 0.
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // The frame used is the last one, the outermost frame recorded for the exception,
                // which is this action itself. For example, if Fill throws inside
                // ViewAllStatelist, the frames run from the data code through ViewAllStatelist to
                // ViewState. ErrorLine is then the line in ViewState that made the call, not the
                // line that threw.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // After AddError stores the record, the action renders the ViewState view with no
                // model, so the page shows without the state list.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                return View();

            }
        }

        //Get One Time Execution And Bind ViewState
        //LocationModel Type Retrive All State
        private List<LocationModel> ViewAllStatelist()
        {
            // Each call opens its own connection from strconnect. The using block disposes it even
            // when Fill or a conversion throws, and that exception then reaches the calling
            // action's catch.
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                // The result starts empty and receives one LocationModel per returned row, in the
                // order the procedure returns them.
                List<LocationModel> objState = new List<LocationModel>();
                // The command calls the stored procedure SP_ViewState by name with no parameters,
                // so the procedure alone decides which states and columns come back.
                SqlDataAdapter da = new SqlDataAdapter(new SqlCommand("SP_ViewState", con) { CommandType = CommandType.StoredProcedure });
                DataTable dtviewstate = new DataTable();
                //Connection Open
                con.Open();
                // The connection is already open, so Fill leaves it open after loading every row.
                // The explicit Close below then ends it before the using block disposes it.
                da.Fill(dtviewstate);
                // The loop indexes rows by position. A table with zero rows skips the loop and
                // returns an empty list.
                for (int i = 0; i < dtviewstate.Rows.Count; i++)
                {
                    LocationModel obj = new LocationModel();
                    // The ID goes through ToString before conversion. A value of 7 becomes "7" and
                    // then 7, while a DBNull becomes "" and throws a FormatException. Column
                    // lookups by name throw an ArgumentException if the procedure stops returning
                    // State_ID or State_Name.
                    obj.State_ID = Convert.ToInt32(dtviewstate.Rows[i]["State_ID"].ToString());
                    obj.State_Name = dtviewstate.Rows[i]["State_Name"].ToString();
                    // Convert.ToBoolean takes a SQL bit as true or false, and any nonzero integer
                    // as true. A DBNull status throws an InvalidCastException.
                    obj.State_Status1 = Convert.ToBoolean(dtviewstate.Rows[i]["Status"]);
                    // The same Status value is also kept as text. A bit column holding 1 comes
                    // through as "True", so the string and the boolean always describe the same
                    // row value.
                    obj.State_Status = Convert.ToString(dtviewstate.Rows[i]["Status"]);
                    objState.Add(obj);
                }
                //Connection Close
                con.Close();
                // The list is returned from inside the using block; disposing the connection does
                // not affect the objects already built.
                return objState;
            }

        }

        //Add 
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult Add(LocationModel Location)
        {
            // Being marked HttpPost and ValidateAntiForgeryToken, this action runs only for a POST
            // that carries a valid anti-forgery form token matching the cookie. MVC rejects any
            // other request before this body starts.
            try
            {
                // This is the same Session presence test as the list pages. Any request that fails
                // it, or the Designation test, is answered with the ViewState action's result
                // serialized as JSON rather than a redirect.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // The session values are copied here because UserName, SiteName and
                        // Designation travel with the new record into LocationState.Add.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        //ModelState Code For Validation Check
                        if (ModelState != null)
                        {
                            // A new LocationState is created per request. Whatever its Add method
                            // returns is serialized to JSON as it stands, and AllowGet is passed
                            // even though only POST reaches this action.
                            LocationState objLocationState = new LocationState();
                            //============= //Method For Adding Record ====================================== //----------------------
                            return Json(objLocationState.Add(Location, UserName, SiteName, Designation), JsonRequestBehavior.AllowGet);
                            //============= //Method For Adding Record ====================================== //----------------------
                        }
                        else
                        {
                            //============= //Method For Page Refresh ====================================== //----------------------
                            return Json(ViewState());
                            //============= //Method For Page Refresh ====================================== //----------------------
                        }

                    }
                    else
                    {
                        //============= //Method For Page Refresh ====================================== //----------------------
                        return Json(ViewState());
                        //============= //Method For Page Refresh ====================================== //----------------------
                    }

                }
                else
                {
                    //============= //Method For Page Refresh ====================================== //----------------------
                    return Json(ViewState());
                    //============= //Method For Page Refresh ====================================== //----------------------
                }

            }
            catch (Exception ex)
            {
                // The catch mirrors the one in ViewState. After logging, it runs ViewState again
                // and wraps that action's result in JSON, so an admin session triggers the state
                // list query a second time.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // ErrorLine comes from the outermost frame, which is Add itself. A failure deep
                // inside LocationState.Add is therefore logged at the line in Add that called it.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The record is tagged with the session user name reloaded at the start of this
                // catch block.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                //============= //Method For Page Refresh ====================================== //----------------------
                return Json(ViewState());
                //============= //Method For Page Refresh ====================================== //----------------------

            }
        }

        //Edit
        public JsonResult GetbyID(int ID)
        {
            // Lacking an HttpPost attribute, this endpoint answers GET requests, such as an edit
            // dialog fetching one state by ID. JSON over GET in MVC requires
            // JsonRequestBehavior.AllowGet, which the allowed branch supplies.
            try
            {
                // Requests without the needed session values, or from other designations, get the
                // ViewState result as JSON instead of the record.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // The session fields are refreshed here as in the other actions, although
                        // the lookup below does not take them as arguments.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // LocationState supplies the full list of states; the filtering by ID
                        // happens in memory here, not in the database.
                        LocationState objLocationState = new LocationState();
                        LocationModel objState = new LocationModel();
                        //============= //Method For Getting State ====================================== //----------------------
                        LocationModel objVehicle = objLocationState.StateListAll().Find(x => x.State_ID.Equals(ID));
                        // Find returns the first state whose State_ID equals ID, or null when none
                        // matches. For example, with states 3, 7 and 9 loaded, an ID of 7 returns
                        // the second one, while 8 yields null. The JSON response then carries no
                        // object.
                        return Json(objVehicle, JsonRequestBehavior.AllowGet);
                        //============= //Method For Getting State ====================================== //----------------------

                    }
                    else
                    {
                        //============= //Method For Page Refresh ====================================== //----------------------
                        return Json(ViewState(), JsonRequestBehavior.AllowGet);
                        //============= //Method For Page Refresh ====================================== //----------------------

                    }
                }
                else
                {
                    //============= //Method For Page Refresh ====================================== //----------------------
                    return Json(ViewState(), JsonRequestBehavior.AllowGet);
                    //============= //Method For Page Refresh ====================================== //----------------------

                }

            }
            catch (Exception ex)
            {
                // On failure, the error is logged with this method's outermost frame and the
                // ViewState result is returned as JSON.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // As elsewhere, ErrorLine is the line inside GetbyID where the failing call was
                // made, or 0 when symbols are absent.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // ErrUserName comes from Session, so the record names the session user whose edit
                // lookup failed.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                //============= //Method For Page Refresh ====================================== //----------------------
                return Json(ViewState());
                //============= //Method For Page Refresh ====================================== //----------------------

            }
        }

        /*Update The Records*/
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult Update(LocationModel Location)
        {
            // This action is POST-only and checks the anti-forgery token, like Add. The edited
            // state arrives model-bound into Location.
            try
            {
                // Failing the session or designation tests returns the ViewState result as JSON,
                // using AllowGet here, whereas the equivalent fallback in Add omits it.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // UserName, SiteName and Designation are passed with the edited record
                        // into LocationState.Update.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        //ModelState Code For Validation Check
                        if (ModelState != null)
                        {
                            // Update receives the whole bound model. Which fields it writes, and
                            // what it returns for JSON serialization, are decided inside
                            // LocationState.
                            LocationState objLocationState = new LocationState();
                            //============= //Method For Updating State ====================================== //----------------------
                            return Json(objLocationState.Update(Location, UserName, SiteName, Designation), JsonRequestBehavior.AllowGet);
                            //============= //Method For Updating State ====================================== //----------------------

                        }
                        else
                        {
                            //============= //Method For Page Refresh ====================================== //----------------------
                            return Json(ViewState(), JsonRequestBehavior.AllowGet);
                            //============= //Method For Page Refresh ====================================== //----------------------

                        }
                    }
                    else
                    {
                        //============= //Method For Page Refresh ====================================== //----------------------
                        return Json(ViewState(), JsonRequestBehavior.AllowGet);
                        //============= //Method For Page Refresh ====================================== //----------------------

                    }
                }
                else
                {
                    //============= //Method For Page Refresh ====================================== //----------------------
                    return Json(ViewState(), JsonRequestBehavior.AllowGet);
                    //============= //Method For Page Refresh ====================================== //----------------------

                }

            }
            catch (Exception ex)
            {
                // The catch logs the exception against Update's own frame and then answers with
                // the state list action's result.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // For a failure thrown from LocationState.Update, the logged method is Update in
                // this controller, because only the outermost frame is read.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The user name attached to the error is the one read from Session at the start of
                // this catch block.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                //============= //Method For Page Refresh ====================================== //----------------------
                return Json(ViewState());
                //============= //Method For Page Refresh ====================================== //----------------------

            }
        }

        /*Delete Mode*/
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult Delete(int ID)
        {
            // Deleting needs a POST with a valid anti-forgery token. Only the numeric ID is bound
            // from the request.
            try
            {
                // When the session test or the Designation test fails, no delete happens; the
                // ViewState result is serialized instead.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // These values give LocationState.Delete the acting user's name, site and
                        // designation alongside the ID.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // A fresh LocationState handles the delete. Its return value is sent back
                        // as JSON for the page to act on.
                        LocationState objLocationState = new LocationState();
                        //============= //Method For Deleting State ====================================== //----------------------
                        return Json(objLocationState.Delete(ID, UserName, SiteName, Designation), JsonRequestBehavior.AllowGet);
                        //============= //Method For Deleting State ====================================== //----------------------

                    }
                    else
                    {
                        //============= //Method For Page Refresh ====================================== //----------------------
                        return Json(ViewState(), JsonRequestBehavior.AllowGet);
                        //============= //Method For Page Refresh ====================================== //----------------------

                    }
                }
                else
                {
                    //============= //Method For Page Refresh ====================================== //----------------------
                    return Json(ViewState(), JsonRequestBehavior.AllowGet);
                    //============= //Method For Page Refresh ====================================== //----------------------

                }

            }
            catch (Exception ex)
            {
                // Errors from the delete are logged like the others, then the state list action
                // runs again as the JSON reply.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // The ErrorLine and ErrorMethodEvent recorded here identify the Delete action
                // frame, not the frame inside LocationState.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The record carries the session user name, linking the failed delete to the
                // person who tried it.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                //============= //Method For Page Refresh ====================================== //----------------------
                return Json(ViewState());
                //============= //Method For Page Refresh ====================================== //----------------------

            }
        }

 //---//============= //End Location Sate Action  ====================================== //----------------------//---//

//============================================================ ============================================================

        //---//============= //Start Location District Action  ====================================== //----------------------//---//

        //Get One Time Execution And Bind ViewDistrict
        public ActionResult ViewDistrict()
        {
            // The district list page follows the same pattern as ViewState: the session test, the
            // Admin or Manager test, a database read, and logging on failure.
            try
            {
                // This is the any-key-present Session test. The Designation read that follows
                // needs that key to be set.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // Unlike ViewState, this branch also copies Designation into its field
                        // before loading the page.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        LocationModel objState = new LocationModel();
                        // Clearing ModelState keeps the rendered inputs from showing posted values
                        // left over from a previous request.
                        ModelState.Clear();
                        // The view's model is every row from SP_ViewDistrict, each carrying its
                        // state's name for display next to the district.
                        return View(ViewAllDistrictlist());
                    }
                    else
                    {
                        // Users outside Admin and Manager are redirected to the login page, like a
                        // missing session.
                        return RedirectToAction("LogIn", "UserLogin");
                    }

                }
                else
                {
                    // This is reached only when none of the five Session keys is set.
                    return RedirectToAction("LogIn", "UserLogin");
                }

            }
            catch (Exception ex)
            {
                // The district page's catch reloads UserName for the error record before building
                // it.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                // The file and line taken from this trace are filled only when debug symbols are
                // available; otherwise they are null and 0.
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // The line recorded is the one in ViewDistrict that made the failing call, since
                // the last frame of the trace is this action.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // After AddError runs, the district view renders with no model.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                return View();

            }
        }

        //Get One Time Execution And Bind ViewDistrict
        //LocationModel Type Retrive All District
        private List<LocationModel> ViewAllDistrictlist()
        {
            // This helper opens a fresh connection per call and disposes it through using, so a
            // failure in Fill or in the row mapping cannot leave it open.
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                // The list starts empty. A procedure that returns no rows gives an empty list to
                // the view.
                List<LocationModel> objState = new List<LocationModel>();
                // SP_ViewDistrict runs as a stored procedure with no parameters; its result set
                // decides which districts appear.
                SqlDataAdapter da = new SqlDataAdapter(new SqlCommand("SP_ViewDistrict", con) { CommandType = CommandType.StoredProcedure });
                // The table name reads as state, but this DataTable holds the district rows.
                DataTable dtviewstate = new DataTable();
                //Connection Open
                con.Open();
                // The explicit Open before Fill means Fill leaves the connection open, and the
                // Close below ends it.
                da.Fill(dtviewstate);
                // One LocationModel is built per row, in the order the procedure returns them.
                for (int i = 0; i < dtviewstate.Rows.Count; i++)
                {
                    LocationModel obj = new LocationModel();
                    // This procedure names its columns Dist_ID and Dist_Name. If they are renamed,
                    // the row indexer throws an ArgumentException. A DBNull ID becomes "" and then
                    // throws a FormatException.
                    obj.District_ID = Convert.ToInt32(dtviewstate.Rows[i]["Dist_ID"].ToString());
                    obj.District_Name = dtviewstate.Rows[i]["Dist_Name"].ToString();
                    // The state name is copied per district so the list can show each district's
                    // parent state without a second query.
                    obj.State_Name = dtviewstate.Rows[i]["State_Name"].ToString();
                    // A bit status becomes true or false here, and a DBNull status throws an
                    // InvalidCastException.
                    obj.District_Status1 = Convert.ToBoolean(dtviewstate.Rows[i]["Status"]);
                    // The same status is kept as text, for example "True" for a bit of 1.
                    obj.District_Status = Convert.ToString(dtviewstate.Rows[i]["Status"]);
                    objState.Add(obj);
                }

                //Connection Close
                con.Close();
                // The finished list is returned while still inside the using block; the connection
                // is disposed on the way out.
                return objState;
            }

        }

        /*bindstate custom*/

        public JsonResult BindState()
        {
            // This endpoint feeds the state dropdown on the district page. It is reachable by GET
            // and returns the list from LocationDistrict.StateListAll as JSON.
            try
            {
                // When this Session test or the Designation test fails, the reply is the
                // ViewDistrict result serialized as JSON, not the state list.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // The session values are refreshed, although StateListAll below takes no
                        // arguments.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // State data for this page is read through LocationDistrict, separate from
                        // the LocationState class used by the State section.
                        LocationDistrict objLocationDistrict = new LocationDistrict();
                        LocationModel objState = new LocationModel();
                        // ToList copies whatever StateListAll returns into a new list before
                        // serialization.
                        List<LocationModel> objvehicle = objLocationDistrict.StateListAll().ToList();
                        // AllowGet is needed because this action answers GET, and MVC refuses to
                        // write JSON for GET without it.
                        return Json(objvehicle, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        // Non-Admin and non-Manager users get the district list action's result,
                        // which for them is a redirect to login, serialized as JSON.
                        return Json(ViewDistrict(), JsonRequestBehavior.AllowGet);
                    }

                }
                else
                {
                    // When no Session key is present at all, the reply is the same ViewDistrict
                    // result wrapped in JSON.
                    return Json(ViewDistrict(), JsonRequestBehavior.AllowGet);
                }

            }
            catch (Exception ex)
            {
                // A failure while reading the dropdown is logged, and the district page action
                // runs again as the reply.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // The method recorded is BindState, the outermost frame of the exception.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The session user name is attached so the failed lookup can be traced to a user.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                return Json(ViewDistrict());
            }
        }

        /// <summary>
        /// Adding a district requires a POST with a valid anti-forgery token. The district fields
        /// arrive model-bound into Location.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult AddDistrict(LocationModel Location)
        {
            // Everything, including the session reads, runs inside try, so any failure is logged
            // and answered with the district list result.
            try
            {
                // The Session presence test is the first gate; the Admin or Manager test is the
                // second.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // UserName, SiteName and Designation are copied here to be passed along
                        // with the new district.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        //ModelState Code For Validation Check
                        if (ModelState != null)
                        {
                            // LocationDistrict performs the insert through its AddDistict method,
                            // and its return value is serialized directly as the JSON reply.
                            LocationDistrict objLocation = new LocationDistrict();
                            //============= //Method For Adding District ====================================== //----------------------
                            return Json(objLocation.AddDistict(Location, UserName, SiteName, Designation), JsonRequestBehavior.AllowGet);
                            //============= //Method For Adding District ====================================== //----------------------

                        }
                        else
                        {
                            //============= //Method For Page Refresh ====================================== //----------------------
                            return Json(ViewDistrict());
                            //============= //Method For Page Refresh ====================================== //----------------------

                        }
                    }
                    else
                    {
                        //============= //Method For Page Refresh ====================================== //----------------------
                        return Json(ViewDistrict(), JsonRequestBehavior.AllowGet);
                        //============= //Method For Page Refresh ====================================== //----------------------

                    }
                }
                else
                {
                    //============= //Method For Page Refresh ====================================== //----------------------
                    return Json(ViewDistrict(), JsonRequestBehavior.AllowGet);
                    //============= //Method For Page Refresh ====================================== //----------------------

                }

            }
            catch (Exception ex)
            {
                // The add's catch logs the error and then returns ViewDistrict's result as JSON.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // ErrorLine points at the line in AddDistrict where the failing call started, or 0
                // without symbols.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The logged user is taken from Session at the start of this catch block.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                return Json(ViewDistrict());
            }

        }

        //Edit
        public JsonResult GetDistrictDetails(int ID)
        {
            // This endpoint is reachable by GET and returns one district for editing. It asks
            // LocationDistrict for rows by ID and then narrows the result in memory.
            try
            {
                // Requests that fail the session or designation tests get the district list result
                // as JSON instead of a record.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // The session fields are refreshed as in every allowed branch; the lookup
                        // below uses only the ID.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // LocationDistrict supplies the rows. The LocationModel created on the
                        // next line is not used in this method.
                        LocationDistrict objLocationDistrict = new LocationDistrict();
                        LocationModel objdistrict = new LocationModel();
                        //============= //Method For Getting District By ID ====================================== //----------------------
                        LocationModel objVehicle = objLocationDistrict.DistrictByID(ID).Find(x => x.District_ID.Equals(ID));
                        // DistrictByID's list is searched again for a District_ID equal to ID.
                        // Find yields that district, or null when the list holds no match, and the
                        // JSON reply then has no object.
                        return Json(objVehicle, JsonRequestBehavior.AllowGet);
                        //============= //Method For Getting District By ID ====================================== //----------------------

                    }
                    else
                    {
                        //============= //Method For Page Refresh ====================================== //----------------------
                        return Json(ViewDistrict(), JsonRequestBehavior.AllowGet);
                        //============= //Method For Page Refresh ====================================== //----------------------

                    }
                }
                else
                {
                    //============= //Method For Page Refresh ====================================== //----------------------
                    return Json(ViewDistrict(), JsonRequestBehavior.AllowGet);
                    //============= //Method For Page Refresh ====================================== //----------------------

                }

            }
            catch (Exception ex)
            {
                // A failing lookup is logged under GetDistrictDetails, and the district list
                // action answers instead.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // The frame used is the outermost one, so a fault inside DistrictByID is recorded
                // at the calling line here.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The error is tagged with the session user name reloaded in this catch block.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                //============= //Method For Page Refresh ====================================== //----------------------
                return Json(ViewDistrict());
                //============= //Method For Page Refresh ====================================== //----------------------

            }
        }

        /*Update The Records*/
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult UpdateDistrict(LocationModel Location)
        {
            // Updating a district needs a POST with the anti-forgery token. The edited fields are
            // bound into Location.
            try
            {
                // When the session or designation test fails, nothing is written, and the district
                // list result is returned as JSON.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // The acting user's name, site and designation are refreshed here for the
                        // update call.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        //ModelState Code For Validation Check
                        if (ModelState != null)
                        {
                            // LocationDistrict.UpdateDistrict receives the bound model plus the
                            // user details. Its return value becomes the JSON reply.
                            LocationDistrict objLocationDistrict = new LocationDistrict();
                            //============= //Method For Updating District ====================================== //----------------------
                            return Json(objLocationDistrict.UpdateDistrict(Location, UserName, SiteName, Designation), JsonRequestBehavior.AllowGet);
                            //============= //Method For Updating District ====================================== //----------------------

                        }
                        else
                        {
                            //============= //Method For Page Refresh ====================================== //----------------------
                            return Json(ViewDistrict(), JsonRequestBehavior.AllowGet);
                            //============= //Method For Page Refresh ====================================== //----------------------

                        }
                    }
                    else
                    {
                        //============= //Method For Page Refresh ====================================== //----------------------
                        return Json(ViewDistrict(), JsonRequestBehavior.AllowGet);
                        //============= //Method For Page Refresh ====================================== //----------------------

                    }
                }
                else
                {
                    //============= //Method For Page Refresh ====================================== //----------------------
                    return Json(ViewDistrict(), JsonRequestBehavior.AllowGet);
                    //============= //Method For Page Refresh ====================================== //----------------------

                }

            }
            catch (Exception ex)
            {
                // Update failures are logged against UpdateDistrict's frame, and the district list
                // action then runs as the reply.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // The recorded line is the one in this action that called into LocationDistrict,
                // not the line that threw inside it.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The session user name reloaded here identifies who attempted the update.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                //============= //Method For Page Refresh ====================================== //----------------------
                return Json(ViewDistrict());
                //============= //Method For Page Refresh ====================================== //----------------------

            }

        }

        /*Delete Mode*/
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult DeleteDistrict(int ID)
        {
            // Deleting a district requires a POST carrying a valid anti-forgery token. Only the ID
            // is bound.
            try
            {
                // A session that fails either test deletes nothing and receives the ViewDistrict
                // result as JSON.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // UserName, SiteName and Designation are refreshed so DeleteDistrict can
                        // receive them with the ID.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // The delete runs through a new LocationDistrict, and whatever
                        // DeleteDistrict returns is serialized to the client.
                        LocationDistrict objLocationDistrict = new LocationDistrict();
                        //============= //Method For Delete District ====================================== //----------------------
                        return Json(objLocationDistrict.DeleteDistrict(ID, UserName, SiteName, Designation), JsonRequestBehavior.AllowGet);
                        //============= //Method For Delete District ====================================== //----------------------

                    }
                    else
                    {
                        //============= //Method For Page Refresh ====================================== //----------------------
                        return Json(ViewDistrict(), JsonRequestBehavior.AllowGet);
                        //============= //Method For Page Refresh ====================================== //----------------------

                    }
                }
                else
                {
                    //============= //Method For Page Refresh ====================================== //----------------------
                    return Json(ViewDistrict(), JsonRequestBehavior.AllowGet);
                    //============= //Method For Page Refresh ====================================== //----------------------

                }

            }
            catch (Exception ex)
            {
                // A failed delete is logged and answered with the district list action's result.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // ErrorMethodEvent and ErrorLine describe the DeleteDistrict action frame.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The session user name attached here ties the failed delete to the user.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                //============= //Method For Page Refresh ====================================== //----------------------
                return Json(ViewDistrict());
                //============= //Method For Page Refresh ====================================== //----------------------

            }
        }
//---//============= //End Location District Action  ====================================== //----------------------//---//
//============================================================ ============================================================
//---//============= //Start Location City Action  ====================================== //----------------------//---//
//Get One Time Execution And Bind ViewCity
        public ActionResult ViewCity()
        {
            // The city list page repeats the district page's checks and logging, but loads its
            // rows from SP_ViewCity.
            try
            {
                // This is the any-key-present Session test. The Designation read that follows
                // relies on that key being set.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // All five session values, including Designation, are refreshed before the
                        // list is loaded.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        LocationModel objState = new LocationModel();
                        // Clearing ModelState stops leftover posted values from overriding the
                        // freshly loaded city list in the rendered helpers.
                        ModelState.Clear();
                        // The view receives one LocationModel per city, each carrying its district
                        // name.
                        return View(ViewAllCitylist());
                    }
                    else
                    {
                        // Designations other than Admin and Manager are sent to the login page.
                        return RedirectToAction("LogIn", "UserLogin");
                    }

                }
                else
                {
                    // This is reached only when every Session key is null.
                    return RedirectToAction("LogIn", "UserLogin");
                }

            }
            catch (Exception ex)
            {
                // The city page's catch reloads UserName from Session to tag the error record.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                // Line and file details in this trace appear only when debug symbols are present;
                // otherwise they are 0 and null.
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // The outermost frame is ViewCity, so a failure inside ViewAllCitylist is logged
                // at the line here that called it.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // After logging, the city view renders with no model.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                return View();

            }
        }

        //Get One Time Execution And Bind ViewCity
        //LocationModel Type Retrive All City
        private List<LocationModel> ViewAllCitylist()
        {
            // Each call builds, opens and disposes its own connection. The using block closes it
            // even when a conversion in the loop throws.
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                // The list begins empty and stays empty when SP_ViewCity returns no rows.
                List<LocationModel> objState = new List<LocationModel>();
                // The stored procedure takes no parameters and decides alone which cities are
                // listed.
                SqlDataAdapter da = new SqlDataAdapter(new SqlCommand("SP_ViewCity", con) { CommandType = CommandType.StoredProcedure });
                // This table holds the city rows despite its name.
                DataTable dtviewstate = new DataTable();
                //Connection Open
                con.Open();
                // The connection is already open, so Fill loads all rows and leaves it open for
                // the explicit Close below.
                da.Fill(dtviewstate);
                // Rows are mapped in the order the procedure returns them.
                for (int i = 0; i < dtviewstate.Rows.Count; i++)
                {
                    LocationModel obj = new LocationModel();
                    // City_ID is converted through its text form: 15 becomes "15" and then 15,
                    // while a DBNull gives "" and a FormatException.
                    obj.City_ID = Convert.ToInt32(dtviewstate.Rows[i]["City_ID"].ToString());
                    obj.City_Name = dtviewstate.Rows[i]["City_Name"].ToString();
                    // This procedure names the parent column DistrictName, not Dist_Name as
                    // SP_ViewDistrict does. A missing column throws an ArgumentException from the
                    // row indexer.
                    obj.District_Name = dtviewstate.Rows[i]["DistrictName"].ToString();
                    // The bit status becomes true or false. A DBNull here throws an
                    // InvalidCastException.
                    obj.City_Status1 = Convert.ToBoolean(dtviewstate.Rows[i]["Status"]);
                    // The text form of the same status, such as "False", is kept alongside the
                    // boolean.
                    obj.City_Status = Convert.ToString(dtviewstate.Rows[i]["Status"]);
                    objState.Add(obj);
                }

                //Connection Close
                con.Close();
                // The completed list is returned before the using block disposes the connection.
                return objState;
            }

        }
        /// <summary>
        /// This GET endpoint fills the district dropdown on the city page from
        /// LocationCity.GetDistrictList. It has the same session and Admin or Manager gates as the
        /// other actions.
        /// </summary>
        public JsonResult BindDistrict()
        {
            // The dropdown read and the session access share one try, so any failure returns the
            // city list result as JSON after logging.
            try
            {
                // A request failing this Session test receives ViewCity's result wrapped in JSON.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // The session values are refreshed, although GetDistrictList takes no
                        // arguments.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // District options for the city form come through LocationCity, not
                        // LocationDistrict.
                        LocationCity objLocationCity = new LocationCity();
                        LocationModel objState = new LocationModel();
                        // ToList copies the returned districts into a list for serialization.
                        List<LocationModel> objvehicle = objLocationCity.GetDistrictList().ToList();
                        // AllowGet lets MVC write this JSON in answer to a GET request.
                        return Json(objvehicle, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        // Users outside Admin and Manager receive the ViewCity result, a login
                        // redirect for them, as JSON.
                        return Json(ViewCity(), JsonRequestBehavior.AllowGet);
                    }

                }
                else
                {
                    // With no Session key set, the same city list fallback is returned.
                    return Json(ViewCity(), JsonRequestBehavior.AllowGet);
                }

            }
            catch (Exception ex)
            {
                // A failed dropdown load is logged here before the fallback runs.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // The frame recorded is BindDistrict's own, the outermost in the exception's
                // trace.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The session user name is attached to the error record.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                return Json(ViewCity());
            }
        }

        //ADD
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult AddCity(LocationModel Location)
        {
            // Adding a city needs a POST with a valid anti-forgery token. The city fields are
            // bound into Location.
            try
            {
                // When either the session test or the designation test fails, no city is added and
                // the ViewCity result is returned as JSON.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // UserName, SiteName and Designation are copied here to accompany the new
                        // city.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        //ModelState Code For Validation Check
                        if (ModelState != null)
                        {
                            // LocationCity.AddCity performs the insert, and its return value is
                            // serialized unchanged as the reply.
                            LocationCity objLocation = new LocationCity();
                            //============= //Method For Adding City ====================================== //----------------------
                            return Json(objLocation.AddCity(Location, UserName, SiteName, Designation), JsonRequestBehavior.AllowGet);
                            //============= //Method For Adding City ====================================== //----------------------

                        }
                        else
                        {
                            //============= //Method For Page Refresh ====================================== //----------------------
                            return Json(ViewCity());
                            //============= //Method For Page Refresh ====================================== //----------------------

                        }
                    }
                    else
                    {
                        //============= //Method For Page Refresh ====================================== //----------------------
                        return Json(ViewCity(), JsonRequestBehavior.AllowGet);
                        //============= //Method For Page Refresh ====================================== //----------------------

                    }
                }
                else
                {
                    //============= //Method For Page Refresh ====================================== //----------------------
                    return Json(ViewCity(), JsonRequestBehavior.AllowGet);
                    //============= //Method For Page Refresh ====================================== //----------------------

                }

            }
            catch (Exception ex)
            {
                // On failure, the add is logged and the city list action runs as the JSON reply.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // ErrorLine names the line in AddCity that made the failing call, or 0 when
                // symbols are missing.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The logged user name comes from Session at the start of this catch.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                return Json(ViewCity());
            }

        }

        //Edit
        public JsonResult GetCityDetails(int ID)
        {
            // This GET endpoint returns one city for editing. It asks LocationCity.CityByID for
            // rows and then picks the match in memory.
            try
            {
                // Failing sessions and designations get the city list result as JSON rather than
                // the record.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // The session fields are refreshed; the lookup itself uses only the ID.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // LocationCity supplies the rows. The LocationModel created next is not
                        // used in this method.
                        LocationCity objLocationCity = new LocationCity();
                        LocationModel objcity = new LocationModel();
                        //============= //Method For Getting City By ID ====================================== //----------------------
                        LocationModel objVehicle = objLocationCity.CityByID(ID).Find(x => x.City_ID.Equals(ID));
                        // Find picks the first row whose City_ID equals ID from CityByID's list,
                        // or null when none matches. The JSON reply is then empty.
                        return Json(objVehicle, JsonRequestBehavior.AllowGet);
                        //============= //Method For Getting City By ID ====================================== //----------------------

                    }
                    else
                    {
                        //============= //Method For Page Refresh ====================================== //----------------------
                        return Json(ViewCity(), JsonRequestBehavior.AllowGet);
                        //============= //Method For Page Refresh ====================================== //----------------------

                    }
                }
                else
                {
                    //============= //Method For Page Refresh ====================================== //----------------------
                    return Json(ViewCity(), JsonRequestBehavior.AllowGet);
                    //============= //Method For Page Refresh ====================================== //----------------------

                }

            }
            catch (Exception ex)
            {
                // A failed city lookup is logged under GetCityDetails, and the city list action
                // answers.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // A fault inside CityByID is recorded at the line in this action that called it,
                // because only the last frame is read.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The session user name reloaded here is stored with the error.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                //============= //Method For Page Refresh ====================================== //----------------------
                return Json(ViewCity());
                //============= //Method For Page Refresh ====================================== //----------------------

            }
        }

        /*Update The Records*/
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult UpdateCity(LocationModel Location)
        {
            // Updating a city requires a POST with the anti-forgery token. The edited city arrives
            // bound into Location.
            try
            {
                // Requests failing the session or designation tests write nothing and receive the
                // ViewCity result as JSON.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // These values identify the acting user for LocationCity.UpdateCity.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        //ModelState Code For Validation Check
                        if (ModelState != null)
                        {
                            // A new LocationCity performs the update; its return value becomes the
                            // JSON reply as it stands.
                            LocationCity objLocationCity = new LocationCity();
                            //============= //Method For Updating City ====================================== //----------------------
                            return Json(objLocationCity.UpdateCity(Location, UserName, SiteName, Designation), JsonRequestBehavior.AllowGet);
                            //============= //Method For Updating City ====================================== //----------------------

                        }
                        else
                        {
                            //============= //Method For Page Refresh ====================================== //----------------------
                            return Json(ViewCity(), JsonRequestBehavior.AllowGet);
                            //============= //Method For Page Refresh ====================================== //----------------------

                        }
                    }
                    else
                    {
                        //============= //Method For Page Refresh ====================================== //----------------------
                        return Json(ViewCity(), JsonRequestBehavior.AllowGet);
                        //============= //Method For Page Refresh ====================================== //----------------------

                    }
                }
                else
                {
                    //============= //Method For Page Refresh ====================================== //----------------------
                    return Json(ViewCity(), JsonRequestBehavior.AllowGet);
                    //============= //Method For Page Refresh ====================================== //----------------------

                }

            }
            catch (Exception ex)
            {
                // Update errors are logged against UpdateCity's frame before the city list
                // fallback runs.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // The recorded line is in this action, at the call into LocationCity, not inside
                // it.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The session user name links the failed update to its user.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                //============= //Method For Page Refresh ====================================== //----------------------
                return Json(ViewCity());
                //============= //Method For Page Refresh ====================================== //----------------------

            }
        }

        /*Delete Mode*/
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult DeleteCity(int ID)
        {
            // Deleting a city requires a POST with a valid anti-forgery token. Only the ID is
            // bound.
            try
            {
                // A session that fails either test deletes nothing and receives the ViewCity
                // result as JSON.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // The user details are refreshed so DeleteCity receives them with the ID.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // LocationCity.DeleteCity performs the delete, and its return value is
                        // sent back as JSON.
                        LocationCity objLocationCity = new LocationCity();
                        //============= //Method For Delete City ====================================== //----------------------
                        return Json(objLocationCity.DeleteCity(ID, UserName, SiteName, Designation), JsonRequestBehavior.AllowGet);
                        //============= //Method For Delete City ====================================== //----------------------

                    }
                    else
                    {
                        //============= //Method For Page Refresh ====================================== //----------------------
                        return Json(ViewCity(), JsonRequestBehavior.AllowGet);
                        //============= //Method For Page Refresh ====================================== //----------------------

                    }
                }
                else
                {
                    //============= //Method For Page Refresh ====================================== //----------------------
                    return Json(ViewCity(), JsonRequestBehavior.AllowGet);
                    //============= //Method For Page Refresh ====================================== //----------------------

                }

            }
            catch (Exception ex)
            {
                // A failed city delete is logged, then answered with the city list action.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // ErrorMethodEvent and ErrorLine describe the DeleteCity action frame.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The session user name is stored with the error record.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                //============= //Method For Page Refresh ====================================== //----------------------
                return Json(ViewCity());
                //============= //Method For Page Refresh ====================================== //----------------------

            }
        }

//---//============= //End Location City Action  ====================================== //----------------------//---//

//============================================================ ============================================================
//---//============= //Start Location Area Action  ====================================== //----------------------//---//

//Get One Time Execution And Bind ViewArea
        public ActionResult ViewArea()
        {
            // The area list page follows the same checks and logging as the other list pages,
            // loading rows from SP_ViewArea.
            try
            {
                // This is the any-key-present Session test; the Designation read that follows
                // needs that key.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // All five session values are refreshed before the area list is loaded.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        LocationModel objState = new LocationModel();
                        // Clearing ModelState keeps stale posted values out of the area page's
                        // rendered inputs.
                        ModelState.Clear();
                        // Each area row arrives with its city, district and state names, so the
                        // page can show the full chain without more queries.
                        return View(ViewAllArealist());

                    }
                    else
                    {
                        // Designations other than Admin and Manager are redirected to the login
                        // page.
                        return RedirectToAction("LogIn", "UserLogin");
                    }

                }
                else
                {
                    // This is reached only when all five Session keys are null.
                    return RedirectToAction("LogIn", "UserLogin");
                }

            }
            catch (Exception ex)
            {
                // UserName is reloaded from Session to tag the error record from the area page.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                // File and line data in this trace require debug symbols; without them they read
                // null and 0.
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // The last frame is ViewArea, so faults in ViewAllArealist are logged at the
                // calling line in ViewArea.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // After logging, the area view renders without a model.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                return View();
            }
        }

//Get One Time Execution And Bind ViewArea
//LocationModel Type Retrive All Area
private List<LocationModel> ViewAllArealist()
        {
            // Each call uses its own connection, disposed by using whether the read succeeds or a
            // conversion throws.
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                // The list begins empty and is returned empty when SP_ViewArea has no rows.
                List<LocationModel> objState = new List<LocationModel>();
                // The stored procedure runs with no parameters, so it alone chooses the areas
                // returned.
                SqlDataAdapter da = new SqlDataAdapter(new SqlCommand("SP_ViewArea", con) { CommandType = CommandType.StoredProcedure });
                // This table holds the area rows despite its name.
                DataTable dtviewstate = new DataTable();
                //Connection Open
                con.Open();
                // Because the connection was opened first, Fill leaves it open after loading, and
                // Close follows the loop.
                da.Fill(dtviewstate);
                // Rows are mapped one by one in the procedure's order.
                for (int i = 0; i < dtviewstate.Rows.Count; i++)
                {
                    LocationModel obj = new LocationModel();
                    // This procedure uses AreaID, with no underscore. An ID of 42 becomes "42" and
                    // then 42; a DBNull throws a FormatException.
                    obj.Area_ID = Convert.ToInt32(dtviewstate.Rows[i]["AreaID"].ToString());
                    // The area's name is stored in Address, not in a name property, so views for
                    // this list read the name from Address.
                    obj.Address = dtviewstate.Rows[i]["AreaName"].ToString();
                    // The parent names come from the CityName, DistrictName and StateName columns;
                    // a renamed column throws an ArgumentException.
                    obj.City_Name = dtviewstate.Rows[i]["CityName"].ToString();
                    obj.District_Name = dtviewstate.Rows[i]["DistrictName"].ToString();
                    obj.State_Name = dtviewstate.Rows[i]["StateName"].ToString();
                    // The area status goes into the general Status1 and Status members, not the
                    // state, district or city ones. A DBNull status throws an
                    // InvalidCastException.
                    obj.Status1 = Convert.ToBoolean(dtviewstate.Rows[i]["Status"]);
                    // The text copy of the status, such as "True", sits alongside the boolean.
                    obj.Status = Convert.ToString(dtviewstate.Rows[i]["Status"]);
                    objState.Add(obj);
                }

                //Connection Close
                con.Close();
                // The list is returned inside the using block, and the connection is disposed on
                // exit.
                return objState;
            }

        }
        /*bindstate custom*/
        public JsonResult BindStateArea()
        {
            // This GET endpoint fills the state dropdown on the area page from
            // LocationArea.StateListAll. It starts the cascade that the district and city
            // endpoints continue.
            try
            {
                // A request failing this test, or the designation test, gets the ViewArea result
                // as JSON.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // The session fields are refreshed, though StateListAll takes no
                        // arguments.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // State options for the area form come through LocationArea, separate from
                        // LocationState and LocationDistrict.
                        LocationArea objLocationArea = new LocationArea();
                        LocationModel objState = new LocationModel();
                        // ToList copies the states into a list for serialization.
                        List<LocationModel> objvehicle = objLocationArea.StateListAll().ToList();
                        // AllowGet lets this JSON be written in reply to GET.
                        return Json(objvehicle, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        // Users outside Admin and Manager receive the area list action's result, a
                        // login redirect for them, as JSON.
                        return Json(ViewArea(), JsonRequestBehavior.AllowGet);
                    }

                }
                else
                {
                    // With no Session key set, the same ViewArea fallback is returned.
                    return Json(ViewArea(), JsonRequestBehavior.AllowGet);
                }

            }
            catch (Exception ex)
            {
                // A failed state lookup for the area page is logged here.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // The frame recorded is BindStateArea's own.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The session user name is attached to the record.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                return Json(ViewArea());
            }

        }

        /*binddistrict custom*/
        public JsonResult BindDistrictForArea()
        {
            // This GET endpoint returns the full district list from LocationArea.GetDistrictList,
            // not filtered by state; BindDistrictArea handles the filtered case.
            try
            {
                // Failing sessions and designations get the ViewArea result as JSON.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // The session values are refreshed, though the call below takes no
                        // arguments.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // Districts for the area form are read through LocationArea.
                        LocationArea objLocationArea = new LocationArea();
                        LocationModel objState = new LocationModel();
                        // ToList copies the returned districts for serialization.
                        List<LocationModel> objvehicle = objLocationArea.GetDistrictList().ToList();
                        // AllowGet is passed because this action answers GET.
                        return Json(objvehicle, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        // Other designations receive the area list action's result as JSON.
                        return Json(ViewArea(), JsonRequestBehavior.AllowGet);
                    }

                }
                else
                {
                    // With no Session key present, the same fallback applies.
                    return Json(ViewArea(), JsonRequestBehavior.AllowGet);
                }

            }
            catch (Exception ex)
            {
                // Errors while loading the districts are logged before the fallback runs.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // ErrorMethodEvent records BindDistrictForArea, the outermost frame.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The session user name is stored with the error.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                return Json(ViewArea());
            }

        }

        /*bindcity custom*/
        public JsonResult BindCity()
        {
            // This GET endpoint returns every city from LocationArea.CityListAll for the area
            // form. Unlike the other area endpoints, its fallbacks run ViewCity rather than
            // ViewArea.
            try
            {
                // Failing this Session test returns the ViewCity result as JSON.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // The session fields are refreshed, though CityListAll takes no arguments.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // The city list for the area form comes through LocationArea, not
                        // LocationCity.
                        LocationArea objLocationArea = new LocationArea();
                        LocationModel objState = new LocationModel();
                        // ToList copies the cities into a list before serialization.
                        List<LocationModel> objvehicle = objLocationArea.CityListAll().ToList();
                        // AllowGet lets the JSON be written for a GET request.
                        return Json(objvehicle, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        // Users outside Admin and Manager receive the city list action's result as
                        // JSON.
                        return Json(ViewCity(), JsonRequestBehavior.AllowGet);
                    }

                }
                else
                {
                    // With no Session key set, the reply is again the ViewCity result.
                    return Json(ViewCity(), JsonRequestBehavior.AllowGet);
                }

            }
            catch (Exception ex)
            {
                // A failed city lookup is logged here and answered with the ViewCity result.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // The recorded frame is BindCity's own, the outermost of the trace.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The session user name ties the failed lookup to the user.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                return Json(ViewCity());
            }

        }

        /*Bind District according to State Custom*/
        public JsonResult BindDistrictArea(string StateName)
        {
            // This GET endpoint returns the districts of one state, chosen by its name in
            // StateName as model-bound from the request. It is the second step of the area form's
            // cascade.
            try
            {
                // A request failing this test, or the designation test, receives the ViewArea
                // result as JSON.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // The session fields are refreshed; only StateName is passed to the
                        // lookup.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // LocationArea.BindDistrictList does the filtering by state name; matching
                        // rules such as case or spacing are decided there.
                        LocationArea objLocationArea = new LocationArea();
                        LocationModel objState = new LocationModel();
                        // ToList copies the matching districts. When no district matches, the
                        // reply is whatever BindDistrictList returns for that case.
                        List<LocationModel> objvehicle = objLocationArea.BindDistrictList(StateName).ToList();
                        // AllowGet is needed because the dropdown asks for this data with GET.
                        return Json(objvehicle, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        // Other designations receive the area list action's result as JSON.
                        return Json(ViewArea(), JsonRequestBehavior.AllowGet);
                    }

                }
                else
                {
                    // With no Session key at all, the same area list fallback is returned.
                    return Json(ViewArea(), JsonRequestBehavior.AllowGet);
                }

            }
            catch (Exception ex)
            {
                // A failed district lookup by state name is logged here.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // ErrorLine is the line in BindDistrictArea that called into LocationArea.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The session user name is stored with the error.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                return Json(ViewArea());
            }

        }

        /*Bind City according to District Custom*/
        public JsonResult BindCityArea(string DistrictName)
        {
            // This GET endpoint returns the cities of one district, named in DistrictName, and
            // completes the area form's cascade from state to district to city.
            try
            {
                // Sessions failing either test receive the ViewArea result as JSON.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // The session fields are refreshed; only DistrictName reaches the lookup.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // LocationArea.BindCityByDistrict performs the filtering by district name.
                        LocationArea objLocationArea = new LocationArea();
                        LocationModel objState = new LocationModel();
                        // ToList copies the matching cities into a list for serialization.
                        List<LocationModel> objvehicle = objLocationArea.BindCityByDistrict(DistrictName).ToList();
                        // AllowGet allows the JSON reply for this GET request.
                        return Json(objvehicle, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        // Designations other than Admin and Manager receive the area list action's
                        // result as JSON.
                        return Json(ViewArea(), JsonRequestBehavior.AllowGet);
                    }

                }
                else
                {
                    // With no Session key present, the same fallback applies.
                    return Json(ViewArea(), JsonRequestBehavior.AllowGet);
                }

            }
            catch (Exception ex)
            {
                // A failed city lookup by district name is logged before the area list fallback.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // The frame recorded is BindCityArea's own.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The session user name is attached to the record.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                return Json(ViewArea());
            }

        }

        //ADD
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult AddArea(LocationModel Location)
        {
            // Adding an area needs a POST with a valid anti-forgery token. The area fields,
            // including its place in the hierarchy, arrive bound into Location.
            try
            {
                // When the session or designation test fails, no area is added and the ViewArea
                // result is returned as JSON.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // UserName, SiteName and Designation are copied here to travel with the
                        // new area.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        //ModelState Code For Validation Check
                        if (ModelState != null)
                        {
                            // LocationArea.AddArea does the insert, and its return value is
                            // serialized unchanged as the reply.
                            LocationArea objLocation = new LocationArea();
                            //============= //Method For Adding Area ====================================== //----------------------
                            return Json(objLocation.AddArea(Location, UserName, SiteName, Designation), JsonRequestBehavior.AllowGet);
                            //============= //Method For Adding Area ====================================== //----------------------

                        }
                        else
                        {
                            //============= //Method For Page Refresh ====================================== //----------------------
                            return Json(ViewArea());
                            //============= //Method For Page Refresh ====================================== //----------------------

                        }
                    }
                    else
                    {
                        //============= //Method For Page Refresh ====================================== //----------------------
                        return Json(ViewArea(), JsonRequestBehavior.AllowGet);
                        //============= //Method For Page Refresh ====================================== //----------------------

                    }
                }
                else
                {
                    //============= //Method For Page Refresh ====================================== //----------------------
                    return Json(ViewArea(), JsonRequestBehavior.AllowGet);
                    //============= //Method For Page Refresh ====================================== //----------------------

                }

            }
            catch (Exception ex)
            {
                // A failed add is logged, then answered with the area list action's result.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // ErrorLine names the line in AddArea that made the failing call, or 0 without
                // symbols.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The user name comes from Session, read at the start of this catch.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                return Json(ViewArea());
            }

        }

        //Edit
        public JsonResult GetAreaDetails(int ID)
        {
            // This GET endpoint returns one area for editing. It asks LocationArea.AreaByID for
            // rows and then picks the match in memory.
            try
            {
                // Failing sessions and designations receive the ViewArea result as JSON instead of
                // the record.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // The session fields are refreshed; the lookup uses only the ID.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // LocationArea supplies the rows. The LocationModel created next is not
                        // used in this method.
                        LocationArea objLocationArea = new LocationArea();
                        LocationModel objLocationAreamodel = new LocationModel();
                        //============= //Method For Getting Area By ID ====================================== //----------------------
                        LocationModel objVehicle = objLocationArea.AreaByID(ID).Find(x => x.Area_ID.Equals(ID));
                        // Find returns the first row in AreaByID's list whose Area_ID equals ID,
                        // or null when none matches. A null leaves the JSON reply without an
                        // object.
                        return Json(objVehicle, JsonRequestBehavior.AllowGet);
                        //============= //Method For Getting Area By ID ====================================== //----------------------

                    }
                    else
                    {
                        //============= //Method For Page Refresh ====================================== //----------------------
                        return Json(ViewArea(), JsonRequestBehavior.AllowGet);
                        //============= //Method For Page Refresh ====================================== //----------------------

                    }
                }
                else
                {
                    //============= //Method For Page Refresh ====================================== //----------------------
                    return Json(ViewArea(), JsonRequestBehavior.AllowGet);
                    //============= //Method For Page Refresh ====================================== //----------------------

                }

            }
            catch (Exception ex)
            {
                // A failed area lookup is logged under GetAreaDetails before the fallback.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // The recorded line is the call into AreaByID within this action, not the line
                // that threw inside it.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The session user name is stored with the error.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                //============= //Method For Page Refresh ====================================== //----------------------
                return Json(ViewArea());
                //============= //Method For Page Refresh ====================================== //----------------------

            }
        }

        /*Update The Records*/
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult UpdateArea(LocationModel Location)
        {
            // Updating an area requires a POST with the anti-forgery token. The edited area is
            // bound into Location.
            try
            {
                // Requests failing either test write nothing and receive the ViewArea result as
                // JSON.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // These values identify the acting user for LocationArea.UpdateArea.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        //ModelState Code For Validation Check
                        if (ModelState != null)
                        {
                            // A new LocationArea performs the update, and its return value becomes
                            // the JSON reply.
                            LocationArea objLocationArea = new LocationArea();
                            //============= //Method For Updating Area ====================================== //----------------------
                            return Json(objLocationArea.UpdateArea(Location, UserName, SiteName, Designation), JsonRequestBehavior.AllowGet);
                            //============= //Method For Updating Area ====================================== //----------------------

                        }
                        else
                        {
                            //============= //Method For Page Refresh ====================================== //----------------------
                            return Json(ViewArea(), JsonRequestBehavior.AllowGet);
                            //============= //Method For Page Refresh ====================================== //----------------------

                        }
                    }
                    else
                    {
                        //============= //Method For Page Refresh ====================================== //----------------------
                        return Json(ViewArea(), JsonRequestBehavior.AllowGet);
                        //============= //Method For Page Refresh ====================================== //----------------------

                    }
                }
                else
                {
                    //============= //Method For Page Refresh ====================================== //----------------------
                    return Json(ViewArea(), JsonRequestBehavior.AllowGet);
                    //============= //Method For Page Refresh ====================================== //----------------------

                }

            }
            catch (Exception ex)
            {
                // Update failures are logged against UpdateArea's frame, then the area list action
                // answers.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // ErrorLine and ErrorMethodEvent point to this action, not to the code inside
                // LocationArea.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The session user name links the failed update to its user.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                //============= //Method For Page Refresh ====================================== //----------------------
                return Json(ViewArea());
                //============= //Method For Page Refresh ====================================== //----------------------

            }

        }

        /*Delete Mode*/
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult DeleteArea(int ID)
        {
            // Deleting an area requires a POST with a valid anti-forgery token. Only the ID is
            // bound from the request.
            try
            {
                // A session failing either test deletes nothing and receives the ViewArea result
                // as JSON.
                if (Session["UserName"] != null || Session["UserID"] != null || Session["Designation"] != null || Session["SiteID"] != null || Session["SiteName"] != null)
                {
                    //Negation Condition for Designation.
                    if (Session["Designation"].ToString() == "Admin" || Session["Designation"].ToString() == "Manager")
                    {
                        // The user details are refreshed so DeleteArea receives them alongside the
                        // ID.
                        UserName = Session["UserName"].ToString();
                        UserId = Convert.ToInt32(Session["UserID"]);
                        SiteID = Convert.ToInt32(Session["SiteID"]);
                        SiteName = Session["SiteName"].ToString();
                        Designation = Session["Designation"].ToString();
                        // LocationArea.DeleteArea performs the delete, and whatever it returns is
                        // sent back as JSON.
                        LocationArea objLocationArea = new LocationArea();
                        //============= //Method For Deleting Area ====================================== //----------------------
                        return Json(objLocationArea.DeleteArea(ID, UserName, SiteName, Designation), JsonRequestBehavior.AllowGet);
                        //============= //Method For Deleting Area ====================================== //----------------------

                    }
                    else
                    {
                        //============= //Method For Page Refresh ====================================== //----------------------
                        return Json(ViewArea(), JsonRequestBehavior.AllowGet);
                        //============= //Method For Page Refresh ====================================== //----------------------

                    }
                }
                else
                {
                    //============= //Method For Page Refresh ====================================== //----------------------
                    return Json(ViewArea(), JsonRequestBehavior.AllowGet);
                    //============= //Method For Page Refresh ====================================== //----------------------

                }

            }
            catch (Exception ex)
            {
                // A failed area delete is logged, and the area list action then runs as the reply.
                UserName = Session["UserName"].ToString();
                string Message = ex.Message;
                var st = new System.Diagnostics.StackTrace(ex, true);
                //Path Storing
                string Path = st.GetFrame(st.FrameCount - 1).GetFileName();
                //Method Name Stroing
                string Method = st.GetFrame(st.FrameCount - 1).GetMethod().ToString();
                //Exception Line Number Storing
                int Line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                //Type Of Exception
                string Type = ex.GetType().Name;
                //Error Entry Class Object
                ErrorController objError = new ErrorController();
                //Error Model Class Object
                ErrorModel errorModel = new ErrorModel();
                // The recorded method and line describe the DeleteArea action frame, the outermost
                // in the trace.
                errorModel.ErrorLine = Line;
                errorModel.ErrorMessage = Message;
                errorModel.ErrorMethodEvent = Method;
                errorModel.ErrorPath = Path;
                errorModel.ErrorType = Type;
                // The session user name stored here ties the failed delete to the user who
                // attempted it.
                errorModel.ErrUserName = UserName;
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------
                objError.AddError(errorModel);
                //============= //Entry For Exception MEthod Calling ====================================== //----------------------

                //============= //Method For Page Refresh ====================================== //----------------------
                return Json(ViewArea());
                //============= //Method For Page Refresh ====================================== //----------------------

            }
        }
//---//============= //End Location Area Action  ====================================== //----------------------//---//
    }
}
