/*
 * Serves a parking app's JSON endpoints: account checks, login and logout, vehicle entry and exit
 * tickets, penalties, passes, reprints, and per-user and per-site reports. Every action follows
 * one path. It fills an APIMainData reply with a failure default, rejects missing parameters with
 * ParametersMissing, and, except for the three account actions, confirms the session through
 * AppUserLogin.checkLoginStatus. It then calls AppUserLogin lookups and saves and writes Message,
 * ShResult, Data and Token. No state is shared between requests: each action builds its own
 * AppUserLogin and APIMainData, so the client must send emailID, imei and the token from
 * loginCustomer on every call.
 */
using ApiDbProcessor.Model;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace ParkingSystem.Controllers
{
    /// <summary>
    /// MVC controller with no fields. Each action is self-contained and returns Json(aPIMainData)
    /// at its end, or early when validation fails. A maintainer changing one action's reply shape
    /// changes only that action, because the reply objects are built per request and not shared
    /// between actions.
    /// </summary>
    public class AppServerCallController : Controller
    {
        /// <summary>
        /// Builds the standard default reply, measures the time elapsed since a fixed timestamp,
        /// and returns the default reply. Nothing inside the try block writes to aPIMainData, so
        /// the caller sees the "Please try again" message with CodeException whatever the elapsed
        /// span is, and whether or not the parse succeeds.
        /// </summary>
        [HttpPost]
        public ActionResult timeCheck()
        {
            
            // Every action starts from this failure default. Any exception swallowed by the catch
            // at the end then still produces a well-formed reply with CodeException, rather than
            // an error page.
            APIMainData aPIMainData = new APIMainData();
            aPIMainData.Message = "Please try again";
            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
            try
            {
                // Convert.ToDateTime parses with the server's current culture. The string is in
                // year-month-day form with a 24-hour time, which most cultures accept; an
                // unparseable value throws and lands in the empty catch.
                DateTime dTPull = Convert.ToDateTime("2023-01-02 19:00:00");
         
                // Subtracting DateTime values gives a TimeSpan that is negative when the server
                // clock is earlier than the fixed timestamp. The components read below are then
                // negative as well.
                TimeSpan timeSpan = DateTime.Now - dTPull;

                // Hours, Minutes and Seconds are the components left over after whole days, not
                // totals. For example, a span of 1 day, 2 hours and 3 minutes gives Days 1, Hours
                // 2 and Minutes 3, not 26 hours or 1563 minutes.
                int hrdiff = timeSpan.Hours;
                int mindiff = timeSpan.Minutes;
                int secdiff = timeSpan.Seconds;
                int days = timeSpan.Days;
              
            }
            catch (Exception ex)
            {
            }
            // Returns the reply set at the top of the method, since nothing above changed it.
            return Json(aPIMainData);
        }

        /// <summary>
        /// Reports whether an app account exists for emailID. It does not check a password or a
        /// token, and it gives no token back, so a client can call it before logging in.
        /// </summary>
        [HttpPost]
        public ActionResult VerifyCustomer(string imei, string emailID)
        {
            APIMainData aPIMainData = new APIMainData();
            aPIMainData.Message = "Please try again";
            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
            string errmsg = "";

            try
            {
                // imei must be present, but only emailID is passed to the existence check below.
                // Either value being null or "" stops the request with ParametersMissing before
                // any lookup runs.
                if (string.IsNullOrEmpty(imei) || string.IsNullOrEmpty(emailID))
                {
                    aPIMainData.Message = "Invalid login email";
                    aPIMainData.ShResult = (int)ResponseCodeAPI.ParametersMissing;
                    return Json(aPIMainData);
                }
                else
                {
                    AppUserLogin appUserLogin = new AppUserLogin();
                  
                    // errmsg is passed by ref so the helper can leave an explanation. This is the
                    // only action in the class that copies errmsg into the reply text.
                    if (appUserLogin.checkAppUserExistsOrNot(emailID, ref errmsg))
                    {
                        aPIMainData.Message = "App user exists";
                        aPIMainData.ShResult = (int)ResponseCodeAPI.Success;
                    }
                    else
                    {
                        // The helper's error text follows a newline, so a client that shows
                        // Message sees it on a second line. The result code is the literal 201
                        // rather than a ResponseCodeAPI member, so clients must test for that
                        // number to tell "not found" apart from other failures.
                        aPIMainData.Message = "App user not exists\n" + errmsg;
                        aPIMainData.ShResult = 201;
                    }
                   
                }
                
            }
            catch (Exception ex)
            {
            }
            return Json(aPIMainData);

        }
        /// <summary>
        /// Logs an app user in. It validates email and password, then checks that the user's site
        /// and device registration match, and on success returns the AppUserLogin object as Data
        /// along with the session token. Later actions must present this token with the same
        /// emailID and imei to pass checkLoginStatus.
        /// </summary>
        [HttpPost]
        public ActionResult loginCustomer(string imei, string emailID, string password)
        {
            APIMainData aPIMainData = new APIMainData();
            aPIMainData.Message = "Please try again";
            aPIMainData.ShResult = (int) ResponseCodeAPI.CodeException;
            string errmsg = "";
            try
            {
                // All three credentials must be non-empty. An empty password is rejected here,
                // before any lookup runs.
                if (string.IsNullOrEmpty(imei) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(emailID))
                {
                    aPIMainData.Message = "Invalid login parameters.";
                    aPIMainData.ShResult = (int)ResponseCodeAPI.ParametersMissing;
                    return Json(aPIMainData);
                }
                else
                {
                    AppUserLogin appUserLogin = new AppUserLogin();
                    appUserLogin.emailID = emailID;
                    appUserLogin.imei = imei;
                    appUserLogin.password = password;
                    // The token is generated before the credential check, so it is created even
                    // when the check fails. It only reaches the client on the success path, where
                    // it is copied into aPIMainData.Token.
                    appUserLogin.token = appUserLogin.generateTokenForTheCustomer();
                    // Takes no credential arguments and reads emailID, imei and password from the
                    // fields just set. Those assignments must stay before this call.
                    if (appUserLogin.checkAppUserIsValidLoginCredentials( ref errmsg))
                    {
                        // Runs only after the credentials pass, and also reads its input from the
                        // instance fields. A user with valid credentials but a failed registration
                        // check gets CodeException and no token.
                        if (appUserLogin.checkSiteAndDeviceRegistrationDetailsForTheUser())
                        {
                            aPIMainData.Message = "App user exists";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.Success;
                            // The AppUserLogin instance itself is serialized as Data, so its
                            // public members, including those assigned above, appear in the JSON
                            // reply.
                            aPIMainData.Data = appUserLogin;
                            aPIMainData.Token = appUserLogin.token;
                        }
                        else
                        {
                            aPIMainData.Message = "Site details or device details not matched.";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                        }
                    }
                    else
                    {
                        aPIMainData.Message = "Login failed, please check password and email id.";
                        aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                     
                    }

                }
            }
            catch (Exception ex)
            {
            }
            return Json(aPIMainData);
        }

        /// <summary>
        /// Ends a session. It first confirms the session with checkLoginStatus using emailID, imei
        /// and token, then calls logoutUser on the same instance. A failed status check and a
        /// failed logout both return CodeException, with different messages.
        /// </summary>
        [HttpPost]
        public ActionResult logoutCustomer(string imei, string emailID, string password, string token)
        {
            APIMainData aPIMainData = new APIMainData();
            aPIMainData.Message = "Please try again";
            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
            string errmsg = "";
            try
            {
                // password must be non-empty, but it is not assigned to appUserLogin and takes no
                // part in the session check, which uses only emailID, imei and token.
                if (string.IsNullOrEmpty(imei) || string.IsNullOrEmpty(password)  || string.IsNullOrEmpty(token) || string.IsNullOrEmpty(emailID))
                {
                    aPIMainData.Message = "Invalid login parameters.";
                    aPIMainData.ShResult = (int)ResponseCodeAPI.ParametersMissing;
                    return Json(aPIMainData);
                }
                else
                {
                    AppUserLogin appUserLogin = new AppUserLogin();
                    appUserLogin.emailID = emailID;
                    appUserLogin.imei = imei;
                    appUserLogin.token = token;
                    // logoutUser runs only when the status check succeeds, and it shares the same
                    // instance and errmsg. Moving it outside this if would allow a logout without
                    // a confirmed session.
                    if (appUserLogin.checkLoginStatus(ref errmsg))
                    {
                        if (appUserLogin.logoutUser(ref errmsg))
                        {
                            // On success the message reads "Details available", the same text the
                            // list endpoints use. Clients should branch on ShResult rather than on
                            // Message.
                            aPIMainData.Message = "Details available";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.Success;
                        }
                        else
                        {
                            aPIMainData.Message = "Logout failed.";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                        }
                    }
                    else
                    {
                        aPIMainData.Message = "Logout failed, please check password and email id.";
                        aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return Json(aPIMainData);
        }
      
        /// <summary>
        /// Returns the vehicle types and rates for one site after a session check. The lookup fills
        /// a list passed by ref, and that list is wrapped in VehicleTypesRes so the JSON carries it
        /// under "list".
        /// </summary>
        [HttpPost]
        public ActionResult getVehicleTypes(string imei, string emailID, string password ,string token,string siteId)
        {
            
            APIMainData aPIMainData = new APIMainData();
            aPIMainData.Message = "Please try again";
            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
            string errmsg = "";
            try
            {
                // All five parameters are required. siteId is the only one used for the lookup
                // itself; the others are used for validation and the session check.
                if (string.IsNullOrEmpty(imei) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(token)||string.IsNullOrEmpty(siteId) || string.IsNullOrEmpty(emailID))
                {
                    aPIMainData.Message = "Invalid login parameters.";
                    aPIMainData.ShResult = (int)ResponseCodeAPI.ParametersMissing;
                    return Json(aPIMainData);
                }
                else
                {
                    AppUserLogin appUserLogin = new AppUserLogin();
                    appUserLogin.emailID = emailID;
                    appUserLogin.imei = imei;
                    appUserLogin.token = token;
                    // This session check is the pattern repeated across the data actions. emailID,
                    // imei and token are set on a fresh AppUserLogin first, because
                    // checkLoginStatus takes no arguments besides errmsg.
                    if (appUserLogin.checkLoginStatus( ref errmsg))
                    {
                        VehicleTypesRes vehicleTypesRes = new VehicleTypesRes();
                        List<VehicleTypesModel> allvehicle = new List<VehicleTypesModel>();
                        // The helper both returns success and fills allvehicle through ref. A
                        // false return, which may include an empty result, becomes "Parking rate
                        // details not found." with CodeException, and the token is not echoed.
                        if (appUserLogin.getVehicleTypesRatesBySite(siteId, ref errmsg, ref allvehicle))
                        {
                            vehicleTypesRes.list = allvehicle;
                            aPIMainData.Message = "Details available";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.Success;
                            aPIMainData.Data = vehicleTypesRes;
                            // The request token is echoed back unchanged as Token on every
                            // successful data call. The client can keep using the same value.
                            aPIMainData.Token = appUserLogin.token;
                        }
                        else
                        {
                            aPIMainData.Message = "Parking rate details not found.";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                        }
                    }
                    else
                    {
                        aPIMainData.Message = "Login failed, please check password and email id.";
                        aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                    }

                }
            }
            catch (Exception ex)
            {
            }
            return Json(aPIMainData);
        }
        /// <summary>
        /// Records a vehicle entry and returns a ticket record. It normalizes the prepaid flag,
        /// gathers site, device, rate, receipt and pass-holder details through many lookups,
        /// formats pass dates, saves the entry, and returns the filled InRequestDetails as Data.
        /// All lookups finish before the save, so the record handed to saveParkingInRequest is
        /// already complete.
        /// </summary>
        [HttpPost]
        public ActionResult vehicleInRequest(string imei, string emailID, string password, string token, string rateId, string vehNo, string siteId, string deviceId, string userId,string rate,string vehTypeId,string isPrepaid,string vehType)
        {
            APIMainData aPIMainData = new APIMainData();
            aPIMainData.Message = "Please try again";
            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
            string errmsg = "";
            try
            {
                // Only these six values are checked. siteId, deviceId, userId, rate, vehTypeId,
                // isPrepaid and vehType may arrive null and are passed on to the lookups as they
                // are.
                if (string.IsNullOrEmpty(imei) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(token) || 
                    string.IsNullOrEmpty(rateId) || string.IsNullOrEmpty(vehNo) ||string.IsNullOrEmpty(emailID)) 
                {
                    aPIMainData.Message = "Invalid login parameters.";
                    aPIMainData.ShResult = (int)ResponseCodeAPI.ParametersMissing;
                    return Json(aPIMainData);
                }
                else
                {
                    AppUserLogin appUserLogin = new AppUserLogin();
                    appUserLogin.emailID = emailID;
                    appUserLogin.imei = imei;
                    appUserLogin.token = token;
                    if (appUserLogin.checkLoginStatus(ref errmsg))
                    {
                        // Normalizes the prepaid flag to "0" or "1". Null, "", "0" and any casing
                        // of "false" give "0", and anything else gives "1"; for example "True" or
                        // "yes" becomes "1" and "FALSE" becomes "0". The null test comes first so
                        // ToLower is never called on null.
                        if (isPrepaid == null || isPrepaid == "" || isPrepaid=="0" || isPrepaid.ToLower()=="false")
                        {
                            isPrepaid = "0";
                        }
                        else
                        {
                            isPrepaid = "1";
                        }
                        InRequestDetails inRequestDetails = new InRequestDetails();
                        inRequestDetails.deviceId = deviceId;
                        inRequestDetails.siteId = siteId;
                        inRequestDetails.idUser = userId;
                        // The entry time is taken from the server's local clock, not from the
                        // client, and stored as text in year-month-day order with a 24-hour clock.
                        inRequestDetails.inTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        inRequestDetails.isPrepaid = isPrepaid;
                        // An entry has no exit time yet, so outTime is an empty string.
                        inRequestDetails.outTime = "";
                        inRequestDetails.rate = rate;
                        inRequestDetails.vehNo = vehNo;
                        inRequestDetails.vehType = vehType;
                        inRequestDetails.vehTypeId = vehTypeId;
                        // isPrint is "0" when the record goes to saveParkingInRequest. It is
                        // changed only on the object returned to the client after the save
                        // succeeds.
                        inRequestDetails.isPrint = "0";
                        // rateId is converted to an int. Text that is not a whole number throws a
                        // FormatException, and the empty catch turns that into the default failure
                        // reply.
                        inRequestDetails.idRate =Convert.ToInt32(rateId.ToString());
                        // Free minutes and the initial amount are looked up by rateId together
                        // with siteId, so the same rate id can give different values at different
                        // sites. Every lookup writes into the same errmsg, so only the last
                        // helper's message survives, and it is not returned to the client.
                        inRequestDetails.freeMinutes = appUserLogin.getFreeminute(rateId, inRequestDetails.siteId, ref errmsg);
                        inRequestDetails.InitialAmount = appUserLogin.getInitialAmount(rateId, inRequestDetails.siteId, ref errmsg);
                        inRequestDetails.siteName = appUserLogin.getSiteName(inRequestDetails.siteId, ref errmsg);
                        inRequestDetails.siteType = appUserLogin.getSiteType(inRequestDetails.siteId, ref errmsg);
                        inRequestDetails.device = appUserLogin.getDevice(inRequestDetails.deviceId, ref errmsg);
                        inRequestDetails.siteaddress = appUserLogin.getSiteAddress(inRequestDetails.siteId, ref errmsg);
                        inRequestDetails.siteGst = appUserLogin.getSiteGST(inRequestDetails.siteId, ref errmsg);
                        // The receipt number for this site is obtained before the save and stored
                        // on the record, so the saved row and the printed ticket carry the same
                        // number.
                        inRequestDetails.receiptNumber = appUserLogin.getReceiptNumber(inRequestDetails.siteId, ref errmsg);
                        // The pass-holder fields are looked up by vehicle number and the vehType
                        // supplied by the client. A mismatched vehType can therefore leave them at
                        // whatever the helpers return for no match.
                        inRequestDetails.passholderName = appUserLogin.getpassHoldername(inRequestDetails.vehNo, inRequestDetails.vehType, ref errmsg);
                        inRequestDetails.passType = appUserLogin.getpassTypename(inRequestDetails.vehNo, inRequestDetails.vehType, ref errmsg);
                        inRequestDetails.passholdercompanyName = appUserLogin.getpassholdercompanyName(inRequestDetails.vehNo, inRequestDetails.vehType, ref errmsg);
                        inRequestDetails.passholderdesignation = appUserLogin.getholderdesignation(inRequestDetails.vehNo, inRequestDetails.vehType, ref errmsg);
                        inRequestDetails.startdate = appUserLogin.getpassStartdate(inRequestDetails.vehNo, inRequestDetails.vehType, ref errmsg);
                        inRequestDetails.Enddate = appUserLogin.getpassEnddate(inRequestDetails.vehNo, inRequestDetails.vehType, ref errmsg);
                        // Note the argument order of getmaxPassID: errmsg first, then site, user
                        // and vehicle number. This differs from the other helpers.
                        inRequestDetails.passID = appUserLogin.getmaxPassID(ref errmsg, inRequestDetails.siteId, inRequestDetails.idUser, inRequestDetails.vehNo);

                        // The dates are reformatted when either value differs from "-". Both are
                        // then parsed, so a case where only one is "-" sends "-" into
                        // Convert.ToDateTime, which throws; the catch returns the default reply.
                        // Parsing follows the server culture, and the output is
                        // day/month/four-digit-year with slashes.
                        if ((inRequestDetails.startdate != "-") || (inRequestDetails.Enddate != "-"))
                        {
                            var date = Convert.ToDateTime(inRequestDetails.startdate);
                            inRequestDetails.startdate = date.ToString("dd/MM/yyyy");
                            var edate = Convert.ToDateTime(inRequestDetails.Enddate);
                            inRequestDetails.Enddate = edate.ToString("dd/MM/yyyy");
                        }

                        // Saving is the last step. When it fails, the reply says "Parking rate
                        // details not found." whatever the actual cause was, and the gathered
                        // record is not returned.
                        if (appUserLogin.saveParkingInRequest(inRequestDetails,ref errmsg))
                        {
                            if (isPrepaid == "0")
                            {
                                inRequestDetails.isPrint = "1";
                            }
                            // After a successful save, isPrint on the returned object is "1"
                            // whichever prepaid value was used. This value exists only in the
                            // reply, since the save has already run.
                            inRequestDetails.isPrint = "1"; 
                            aPIMainData.Message = "In request generated";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.Success;
                            aPIMainData.Data = inRequestDetails;
                            aPIMainData.Token = appUserLogin.token;
                        }
                        else
                        {
                            aPIMainData.Message = "Parking rate details not found.";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                        }
                    }
                    else
                    {
                        aPIMainData.Message = "Login failed, please check password and email id.";
                        aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                    }

                }
            }
            catch (Exception ex)
            {
            }
            return Json(aPIMainData);
        }
        /// <summary>
        /// Records a vehicle exit found by vehicle number. It resolves the open parking request and
        /// its rate from the number, gathers the rate components, site details and pass details,
        /// saves the exit, and returns the record. The client does not send vehType or a rate; both
        /// are read from stored data.
        /// </summary>
        [HttpPost]
        public ActionResult vehicleOutRequest(string imei, string emailID, string password, string token, string vehNo, string siteId, string deviceId, string userId,  string isPrepaid)
        {
            APIMainData aPIMainData = new APIMainData();
            aPIMainData.Message = "Please try again";
            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
            string errmsg = "";
            try
            {
                // Only imei, password, token, vehNo and emailID are required. siteId, deviceId and
                // userId may be null and are passed to the lookups unchanged.
                if (string.IsNullOrEmpty(imei) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(token) ||
                    string.IsNullOrEmpty(vehNo) || string.IsNullOrEmpty(emailID)) 
                {
                    aPIMainData.Message = "Invalid parameters.";
                    aPIMainData.ShResult = (int)ResponseCodeAPI.ParametersMissing;
                    return Json(aPIMainData);
                }
                else
                {
                    AppUserLogin appUserLogin = new AppUserLogin();
                    appUserLogin.emailID = emailID;
                    appUserLogin.imei = imei;
                    appUserLogin.token = token;
                    if (appUserLogin.checkLoginStatus(ref errmsg))
                    {
                        // Same normalization as on entry, but ToLower is reached only after the
                        // null and "" tests have failed, so it never runs on null.
                        if (isPrepaid == null || isPrepaid == "" || isPrepaid.ToLower() == "false" || isPrepaid == "0")
                        {
                            isPrepaid = "0";
                        }
                        else
                        {
                            isPrepaid = "1";
                        }
                        InRequestDetails inRequestDetails = new InRequestDetails();
                        inRequestDetails.deviceId = deviceId;
                        inRequestDetails.idUser = userId;
                        inRequestDetails.isPrepaid = isPrepaid;
                        inRequestDetails.outTime = "";
                        inRequestDetails.siteId = siteId;
                        inRequestDetails.vehNo = vehNo;
                        // These lookups form a chain and must stay in this order: the vehicle
                        // number finds the parking request id, and that id together with the
                        // number finds the rate id used by every rate lookup below.
                        inRequestDetails.idParkingRequest = appUserLogin.getPakingIDVehicle(inRequestDetails.vehNo, ref errmsg);
                        string rateID = appUserLogin.getRateID(inRequestDetails.idParkingRequest, inRequestDetails.vehNo, ref errmsg);
                        // Convert.ToInt32 on a null string returns 0, while non-numeric text
                        // throws and ends in the default reply. The string rateID, not the int, is
                        // what the rate helpers receive.
                        inRequestDetails.idRate = Convert.ToInt32(rateID);
                        inRequestDetails.siteName = appUserLogin.getSiteName(inRequestDetails.siteId, ref errmsg);
                        inRequestDetails.siteType = appUserLogin.getSiteType(inRequestDetails.siteId, ref errmsg);
                        inRequestDetails.device = appUserLogin.getDevice(inRequestDetails.deviceId, ref errmsg);
                        inRequestDetails.siteaddress = appUserLogin.getSiteAddress(inRequestDetails.siteId, ref errmsg);
                        inRequestDetails.siteGst = appUserLogin.getSiteGST(inRequestDetails.siteId, ref errmsg);
                        // Free minutes, initial time and amount, and the subsequent time and rate
                        // are the inputs an exit fee is built from. The subsequent pair is looked
                        // up by rate id alone, without siteId.
                        inRequestDetails.freeMinutes = appUserLogin.getFreeminute(rateID, inRequestDetails.siteId, ref errmsg);
                        inRequestDetails.InitialTime = appUserLogin.getInitialTime(rateID, inRequestDetails.siteId, ref errmsg);
                        inRequestDetails.InitialAmount = appUserLogin.getInitialAmount(rateID, inRequestDetails.siteId, ref errmsg);
                        inRequestDetails.SubsequentRate = appUserLogin.getSubsequntAmount(rateID, ref errmsg);
                        inRequestDetails.SubsequentTime = appUserLogin.getSubsequntTime(rateID, ref errmsg);
                        inRequestDetails.isPrint = "0";
                        // The vehicle type comes from stored data for this site and number. It
                        // must be read before the pass-holder lookups, which take it as a key.
                        inRequestDetails.vehType = appUserLogin.getpassvehicleType(inRequestDetails.siteId, inRequestDetails.vehNo, ref errmsg);
                        inRequestDetails.passholderName = appUserLogin.getpassHoldername(inRequestDetails.vehNo, inRequestDetails.vehType,ref errmsg);
                        inRequestDetails.passType = appUserLogin.getpassTypename(inRequestDetails.vehNo,inRequestDetails.vehType,ref errmsg) ;
                        inRequestDetails.passholdercompanyName = appUserLogin.getpassholdercompanyName(inRequestDetails.vehNo, inRequestDetails.vehType,ref errmsg);
                        inRequestDetails.passholderdesignation = appUserLogin.getholderdesignation(inRequestDetails.vehNo, inRequestDetails.vehType, ref errmsg);
                        inRequestDetails.startdate = appUserLogin.getpassStartdate(inRequestDetails.vehNo, inRequestDetails.vehType, ref errmsg);
                        inRequestDetails.Enddate = appUserLogin.getpassEnddate(inRequestDetails.vehNo, inRequestDetails.vehType, ref errmsg);

                        // Same date reformatting as on entry. If exactly one of the two dates is
                        // "-", the parse throws and the default reply is returned.
                        if ((inRequestDetails.startdate != "-") || (inRequestDetails.Enddate != "-"))
                        {
                            var date = Convert.ToDateTime(inRequestDetails.startdate);
                            inRequestDetails.startdate = date.ToString("dd/MM/yyyy");
                            var edate = Convert.ToDateTime(inRequestDetails.Enddate);
                            inRequestDetails.Enddate = edate.ToString("dd/MM/yyyy");
                        }

                        // saveVehicleOutDetails receives the record with outTime "" and isPrint
                        // "0". Whatever it stores or computes for the exit happens inside that
                        // helper.
                        if (appUserLogin.saveVehicleOutDetails(inRequestDetails,ref errmsg))
                        {
                            if (isPrepaid == "0")
                            {
                                inRequestDetails.isPrint = "1";
                            }
                            // The reply always marks the record printable after a successful save,
                            // regardless of the prepaid flag.
                            inRequestDetails.isPrint = "1";
                            aPIMainData.Message = "Out request generated";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.Success;
                            aPIMainData.Data = inRequestDetails;
                            aPIMainData.Token = appUserLogin.token;
                        }
                        else
                        {
                            aPIMainData.Message = "Parking rate details not found.";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                        }
                    }
                    else
                    {
                        aPIMainData.Message = "Login failed, please check password and email id.";
                        aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                    }

                }
            }
            catch (Exception ex)
            {
            }
            return Json(aPIMainData);
        }
        
        /// <summary>
        /// Lists parking requests filtered by type and search for the caller's site. This action
        /// has no [HttpPost], so it matches any verb, but Json is called with the default
        /// JsonRequestBehavior. MVC refuses to write that result for a GET, and the refusal happens
        /// after this method returns, outside its catch.
        /// </summary>
        public ActionResult getRequests(string imei, string emailID, string password, string token, string search, string type)
        {
            APIMainData aPIMainData = new APIMainData();
            aPIMainData.Message = "Please try again";
            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
            string errmsg = "";
            try
            {
                // type and search must both be non-empty. An empty search string is rejected
                // rather than treated as a request for everything.
                if (string.IsNullOrEmpty(imei) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(token) 
                    ||  string.IsNullOrEmpty(type) || string.IsNullOrEmpty(search) || string.IsNullOrEmpty(emailID))
                {
                    aPIMainData.Message = "Invalid parameters.";
                    aPIMainData.ShResult = (int)ResponseCodeAPI.ParametersMissing;
                    return Json(aPIMainData);
                }
                else
                {
                    AppUserLogin appUserLogin = new AppUserLogin();
                    appUserLogin.emailID = emailID;
                    appUserLogin.imei = imei;
                    // The site id is resolved from email and password before the session check, so
                    // a wrong password yields whatever getsiteidemail returns for no match. The
                    // list is then filtered by that stored site id, not by a value from the
                    // client.
                    appUserLogin.siteId = appUserLogin.getsiteidemail(emailID, password, ref errmsg); 
                    appUserLogin.token = token;
                    if (appUserLogin.checkLoginStatus(ref errmsg))
                    {
                        RequestDetailsMain requestDetailsMain = new RequestDetailsMain();
                        requestDetailsMain.list = new List<RequestDetails>();
                        List<RequestDetails> allrequests = new List<RequestDetails>();
                        // The list is filled through the first ref argument. type and search are
                        // passed through without any check of their content, and the site filter
                        // is the last argument.
                        if (appUserLogin.getVehicleRequests(ref allrequests, type, search, ref errmsg, appUserLogin.siteId))
                        {
                            requestDetailsMain.list = allrequests;
                            // The success text reads "Out request generated" even though this is a
                            // listing. The same text is reused by the reprint and report actions.
                            aPIMainData.Message = "Out request generated";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.Success;
                            aPIMainData.Data = requestDetailsMain;
                            aPIMainData.Token = appUserLogin.token;
                        }
                        else
                        {
                            aPIMainData.Message = "Parking rate details not found.";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                        }
                    }
                    else
                    {
                        aPIMainData.Message = "Login failed, please check password and email id.";
                        aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                    }

                }
            }
            catch (Exception ex)
            {
            }
            return Json(aPIMainData);
        }
        /// <summary>
        /// Issues a penalty ticket for a vehicle. It looks up the penalty rate for the site and
        /// penalty type, collects site and device details and a penalty number, and saves only when
        /// a rate was found. The saved record is returned with isPrint set to "1".
        /// </summary>
        [HttpPost]
        public ActionResult penaltyDetails(string imei, string emailID, string password, string token, string userId, string siteId, string deviceId,  string vehNo,  string penaltyType, string no_of_time)
        {
            APIMainData aPIMainData = new APIMainData();
            aPIMainData.Message = "Please try again";
            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
            string errmsg = "";
            try
            {
                // Every one of the ten parameters must be non-empty. no_of_time is kept as text
                // and is not parsed here.
                if (string.IsNullOrEmpty(imei) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(token)||
                    string.IsNullOrEmpty(userId)|| string.IsNullOrEmpty(siteId)|| string.IsNullOrEmpty(deviceId)||
                     string.IsNullOrEmpty(penaltyType)|| string.IsNullOrEmpty(vehNo)|| string.IsNullOrEmpty(no_of_time) || string.IsNullOrEmpty(emailID)) 
                {
                    aPIMainData.Message = "Invalid login parameters.";
                    aPIMainData.ShResult = (int)ResponseCodeAPI.ParametersMissing;
                    return Json(aPIMainData);
                }
                else
                {
                    AppUserLogin appUserLogin = new AppUserLogin();
                    appUserLogin.emailID = emailID;
                    appUserLogin.imei = imei;
                    appUserLogin.token = token;
                    if (appUserLogin.checkLoginStatus(ref errmsg))
                    {
                       
                        PenaltyDetails penaltyDetails = new PenaltyDetails();
                        penaltyDetails.deviceId = deviceId;
                        penaltyDetails.siteId = siteId;
                        penaltyDetails.idUser = userId;
                        penaltyDetails.vehno = vehNo;
                        penaltyDetails.penaltyType = penaltyType;
                        penaltyDetails.no_of_time = no_of_time;
                        penaltyDetails.isPrint = "0";
                        // The rate is keyed by site and penalty type. The lookups below run even
                        // when no rate is found, because the rate is tested only after all of
                        // them.
                        penaltyDetails.penaltyrate = appUserLogin.getPenaltyrate(penaltyDetails.siteId, penaltyDetails.penaltyType,ref errmsg);
                        penaltyDetails.siteName = appUserLogin.getSiteName(penaltyDetails.siteId, ref errmsg);
                        penaltyDetails.device = appUserLogin.getDevice(penaltyDetails.deviceId, ref errmsg);
                        penaltyDetails.siteaddress = appUserLogin.getSiteAddress(penaltyDetails.siteId, ref errmsg);
                        penaltyDetails.siteGst = appUserLogin.getSiteGST(penaltyDetails.siteId, ref errmsg);
                        penaltyDetails.siteType = appUserLogin.getSiteType(penaltyDetails.siteId, ref errmsg);
                        // The penalty number is fetched before the rate test, so it is requested
                        // even on the path that saves nothing.
                        penaltyDetails.PenaltyNumber = appUserLogin.getPenaltyNumber(penaltyDetails.siteId, ref errmsg);
                        // Only an exact empty string counts as "no rate"; a null from the helper
                        // would go on to the save. No save is attempted on this path.
                        if (penaltyDetails.penaltyrate == "")
                        {
                           
                            aPIMainData.Message = "Penalty rate details not found.";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                        }
                        else if(appUserLogin.savePenaltydetails(penaltyDetails, ref errmsg))
                        {
                            penaltyDetails.isPrint = "1";
                            aPIMainData.Message = "Penalty request generated";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.Success;
                            aPIMainData.Data = penaltyDetails;
                            aPIMainData.Token = appUserLogin.token;
                        }
                        else
                        {
                            // Every false return from savePenaltydetails is reported as a
                            // duplicate penalty, whatever the helper's reason was.
                            aPIMainData.Message = "Penalty details already exist.";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                        }
                    }
                    else
                    {
                        aPIMainData.Message = "Login failed, please check password and email id.";
                        aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                    }

                }
            }
            catch (Exception ex)
            {
            }
            return Json(aPIMainData);
        }
        /// <summary>
        /// Returns the penalty types and rates configured for a site, wrapped in PenaltyTypesRes
        /// under "penaltylist". It follows the same session-check-then-lookup path as
        /// getVehicleTypes.
        /// </summary>
        [HttpPost]
        public ActionResult getPenaltyTypes(string imei, string emailID, string password, string token, string siteId)
        {
            APIMainData aPIMainData = new APIMainData();
            aPIMainData.Message = "Please try again";
            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
            string errmsg = "";
            try
            {
                if (string.IsNullOrEmpty(imei) || string.IsNullOrEmpty(password)  || string.IsNullOrEmpty(token) 
                    || string.IsNullOrEmpty(siteId) || string.IsNullOrEmpty(emailID))
                {
                    aPIMainData.Message = "Invalid login parameters.";
                    aPIMainData.ShResult = (int)ResponseCodeAPI.ParametersMissing;
                    return Json(aPIMainData);
                }
                else
                {
                    AppUserLogin appUserLogin = new AppUserLogin();
                    appUserLogin.emailID = emailID;
                    appUserLogin.imei = imei;
                    appUserLogin.token = token;
                    if (appUserLogin.checkLoginStatus(ref errmsg))
                    {
                        PenaltyTypesRes vehicleTypesRes = new PenaltyTypesRes();
                        List<PenaltyTypesModel> allvehicle = new List<PenaltyTypesModel>();

                        // The list is filled by ref. A false return becomes "Parking Penalty
                        // details not found.", and no Data or Token is sent.
                        if (appUserLogin.getPenaltyTypesRatesBySite(siteId, ref errmsg, ref allvehicle))
                        {
                            vehicleTypesRes.penaltylist = allvehicle;
                            aPIMainData.Message = "Details available";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.Success;
                            aPIMainData.Data = vehicleTypesRes;
                            aPIMainData.Token = appUserLogin.token;
                        }
                        else
                        {
                            aPIMainData.Message = "Parking Penalty details not found.";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                        }
                    }
                    else
                    {
                        aPIMainData.Message = "Login failed, please check password and email id.";
                        aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                    }

                }
            }
            catch (Exception ex)
            {
            }
            return Json(aPIMainData);
        }

        /// <summary>
        /// Returns the pass types and rates for a site, wrapped in passTypesRes under "passlist".
        /// It follows the same path as the other type lookups.
        /// </summary>
        [HttpPost]
        public ActionResult getPassTypes(string imei, string emailID, string password, string token, string siteId)
        {
            APIMainData aPIMainData = new APIMainData();
            aPIMainData.Message = "Please try again";
            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
            string errmsg = "";
            try
            {
                if (string.IsNullOrEmpty(imei) || string.IsNullOrEmpty(password)  || string.IsNullOrEmpty(token) || 
                    string.IsNullOrEmpty(siteId) || string.IsNullOrEmpty(emailID))
                {
                    aPIMainData.Message = "Invalid login parameters.";
                    aPIMainData.ShResult = (int)ResponseCodeAPI.ParametersMissing;
                    return Json(aPIMainData);
                }
                else
                {
                    AppUserLogin appUserLogin = new AppUserLogin();
                    appUserLogin.emailID = emailID;
                    appUserLogin.imei = imei;
                    appUserLogin.token = token;
                    if (appUserLogin.checkLoginStatus(ref errmsg))
                    {
                        passTypesRes vehicleTypesRes = new passTypesRes();
                        List<passTypesModel> allvehicle = new List<passTypesModel>();

                        // The list is filled by ref and keyed only by siteId. A false return
                        // yields "Parking Pass details not found." with CodeException.
                        if (appUserLogin.getPassTypesRatesBySite(siteId, ref errmsg, ref allvehicle))
                        {
                            vehicleTypesRes.passlist = allvehicle;
                            aPIMainData.Message = "Details available";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.Success;
                            aPIMainData.Data = vehicleTypesRes;
                            aPIMainData.Token = appUserLogin.token;
                        }
                        else
                        {
                            aPIMainData.Message = "Parking Pass details not found.";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                        }
                    }
                    else
                    {
                        aPIMainData.Message = "Login failed, please check password and email id.";
                        aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                    }

                }
            }
            catch (Exception ex)
            {
            }
            return Json(aPIMainData);
        }

        /// <summary>
        /// Issues or renews a parking pass for a vehicle. A gate check on the vehicle number
        /// decides whether to continue. When it continues, a full PassDetails record is built, and
        /// the stored start and end dates plus the stored pass status decide between saving a new
        /// pass, saving a renewal, and refusing with the current end date.
        /// </summary>
        [HttpPost]
        public ActionResult passDetails(string imei, string emailID, string password, string token, string userId, string siteId, string deviceId, string vehNo, string passType,string startdate,string vehicleType, string personName, string companyName, string designation, string contactno, string personemailID)
        {
            APIMainData aPIMainData = new APIMainData();
            aPIMainData.Message = "Please try again";
            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
            string errmsg = "";
            try
            {
                // Eleven values are required. The pass-holder details (personName, companyName,
                // designation, contactno and personemailID) are optional and are stored as they
                // arrive, including null.
                if (string.IsNullOrEmpty(imei) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(token) ||
                    string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(siteId) || string.IsNullOrEmpty(deviceId) ||
                    string.IsNullOrEmpty(passType) || string.IsNullOrEmpty(vehNo) || string.IsNullOrEmpty(vehicleType)|| string.IsNullOrEmpty(startdate) || string.IsNullOrEmpty(emailID))
                {
                    aPIMainData.Message = "Invalid login parameters.";
                    aPIMainData.ShResult = (int)ResponseCodeAPI.ParametersMissing;
                    return Json(aPIMainData);
                }
                else
                {
                    
                    AppUserLogin appUserLogin = new AppUserLogin();
                    appUserLogin.emailID = emailID;
                    appUserLogin.imei = imei;
                    appUserLogin.token = token;
                    if (appUserLogin.checkLoginStatus(ref errmsg))
                    {
                        // A true result leads to building and possibly saving a pass. A false
                        // result skips all of that and replies with the stored end date and a
                        // Success code, without saving.
                        if (appUserLogin.checkpassExistStatus(vehNo , ref errmsg))
                        {
                            PassDetails passDetails = new PassDetails();
                            passDetails.deviceId = deviceId;
                            passDetails.siteId = siteId;
                            passDetails.idUser = userId;
                            passDetails.vehno = vehNo;
                            passDetails.passType = passType;
                            passDetails.vehicleType = vehicleType;
                            passDetails.isPrint = "0";
                            // Amount, validity text and validity days are each looked up by site,
                            // pass type and vehicle type. All three must match a configured pass
                            // rate for the values to be meaningful.
                            passDetails.passAmonut = appUserLogin.getPassAmountdetails(passDetails.siteId, passDetails.passType, passDetails.vehicleType, ref errmsg);
                            passDetails.passvalidity = appUserLogin.getPassValiditydetails(passDetails.siteId, passDetails.passType, passDetails.vehicleType, ref errmsg);
                            passDetails.passValiditydays = appUserLogin.getPassValidityDays(passDetails.siteId, passDetails.passType, passDetails.vehicleType, ref errmsg);
                            // The start date is stored exactly as the client sent it. Unlike the
                            // ticket actions, no parsing or reformatting is done here.
                            passDetails.startdate = startdate;
                            passDetails.siteName = appUserLogin.getSiteName(passDetails.siteId, ref errmsg);
                            passDetails.device = appUserLogin.getDevice(passDetails.deviceId, ref errmsg);
                            passDetails.siteaddress = appUserLogin.getSiteAddress(passDetails.siteId, ref errmsg);
                            passDetails.siteGst = appUserLogin.getSiteGST(passDetails.siteId, ref errmsg);
                            passDetails.siteType = appUserLogin.getSiteType(passDetails.siteId, ref errmsg);
                            passDetails.PassNumber = appUserLogin.getPassNumber(passDetails.siteId, ref errmsg);
                            // The expiry marker, current status and last pass id are read for this
                            // site, user and vehicle before any branch runs, so every path that
                            // reaches the branches performs these reads.
                            passDetails.expired = appUserLogin.ViewEXPIREDPASS(ref errmsg, passDetails.siteId, passDetails.idUser, passDetails.vehno);
                            passDetails.passstatus = appUserLogin.GetPASSStatus(ref errmsg, passDetails.siteId, passDetails.idUser, passDetails.vehno);
                            passDetails.passID = appUserLogin.getmaxPassID(ref errmsg, passDetails.siteId, passDetails.idUser, passDetails.vehno);
                            // The stored end and start dates of any earlier pass are read by
                            // vehicle number and the client's vehicle type. They drive the branch
                            // below.
                            passDetails.oldEnddate = appUserLogin.getpassEnddate(passDetails.vehno, passDetails.vehicleType, ref errmsg);
                            passDetails.oldstartdate = appUserLogin.getpassStartdate(passDetails.vehno, passDetails.vehicleType, ref errmsg);
                            passDetails.passholderName =  personName;
                            passDetails.passholdercompanyName = companyName;
                            passDetails.passholderEmail = personemailID;
                            passDetails.passholderdesignation =  designation;
                            passDetails.passholdercontact = contactno;
                            if (passDetails.passType == "")
                            {
                                aPIMainData.Message = "Parking Pass details not found.";
                                aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                            }
                            else if (passDetails.oldEnddate == "-" && passDetails.oldstartdate == "-")
                            {

                                // Both old dates being "-", the same marker the ticket actions
                                // treat as "no pass dates", leads to a plain save of the new pass.
                                if (appUserLogin.savePassdetails(passDetails, ref errmsg))
                                {
                                    
                                    passDetails.isPrint = "1";
                                    aPIMainData.Message = "Pass request generated";
                                    aPIMainData.ShResult = (int)ResponseCodeAPI.Success;
                                    aPIMainData.Data = passDetails;
                                    aPIMainData.Token = appUserLogin.token;
                                    
                                }
                                else
                                {
                                    aPIMainData.Message = "Parking Pass details not found.";
                                    aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                                }
                            }

                            else
                            {
                                // Stored dates exist, so the end date, start date and status are
                                // read again into a separate object. Only its passstatus is
                                // tested, and its end date goes into the refusal message; the
                                // record that gets saved is still passDetails.
                                DateTime usedate = Convert.ToDateTime(DateTime.Today);
                                PassDetails newpassDetail = new PassDetails();                              
                                newpassDetail.oldEnddate = appUserLogin.getpassEnddate(passDetails.vehno, passDetails.vehicleType, ref errmsg);
                                newpassDetail.oldstartdate = appUserLogin.getpassStartdate(passDetails.vehno, passDetails.vehicleType, ref errmsg);
                                newpassDetail.passstatus = appUserLogin.GetPASSStatus(ref errmsg, passDetails.siteId, passDetails.idUser, passDetails.vehno);

                                // A true status means the existing pass still counts, so nothing
                                // is saved. The reply uses the Success code with a message that
                                // includes the stored end date, so clients must read Message to
                                // tell this case apart from an issued pass; Data and Token stay
                                // unset.
                                if (newpassDetail.passstatus== true)
                                {
                                    aPIMainData.Message = "Pass Not Expired Yet Expired Date:" + newpassDetail.oldEnddate;
                                    aPIMainData.ShResult = (int)ResponseCodeAPI.Success;
                                    
                                }
                                else if (appUserLogin.savePassdetails(passDetails, ref errmsg))
                                {
                                    // With stored dates and a status that is not true, the new
                                    // record is saved as a renewal. The reply then matches the
                                    // first-issue path.
                                    passDetails.isPrint = "1";
                                    aPIMainData.Message = "Pass request generated";
                                    aPIMainData.ShResult = (int)ResponseCodeAPI.Success;
                                    aPIMainData.Data = passDetails;
                                    aPIMainData.Token = appUserLogin.token;
                                }
                                else
                                {
                                    aPIMainData.Message = "Parking Pass details not found.";
                                    aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                                }
                            }
                                                        
                        }
                        else
                        {
                            // This branch runs when checkpassExistStatus returns false. It only
                            // reads the stored end date for the message and replies with Success
                            // without saving, so Data and Token are not set.
                            DateTime usedate = Convert.ToDateTime(DateTime.Today);
                            PassDetails newpassDetail = new PassDetails();
                            newpassDetail.deviceId = deviceId;
                            newpassDetail.siteId = siteId;
                            newpassDetail.idUser = userId;
                            newpassDetail.vehno = vehNo;                           
                            newpassDetail.vehicleType = vehicleType;                           
                            newpassDetail.oldEnddate = appUserLogin.getpassEnddate(newpassDetail.vehno,newpassDetail.vehicleType, ref errmsg);
                            newpassDetail.oldstartdate = appUserLogin.getpassStartdate(newpassDetail.vehno, newpassDetail.vehicleType, ref errmsg);
                            
                            aPIMainData.Message = "Pass Not Expired Yet Expired Date:" + newpassDetail.oldEnddate;
                            aPIMainData.ShResult = (int)ResponseCodeAPI.Success;
                        }
                       
                    }
                    else
                    {
                        aPIMainData.Message = "Login failed, please check password and email id.";
                        aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                    }

                }
            }
            catch (Exception ex)
            {
            }
            return Json(aPIMainData);
        }
        /// <summary>
        /// Finds issued tickets for reprinting by a search value after a session check. The results
        /// are wrapped in ReprintDetailsMain under "Reprintlist". Like getRequests it has no
        /// [HttpPost], so a GET reaches the method but the JSON result is refused when MVC writes
        /// it.
        /// </summary>
        public ActionResult getReprint(string imei, string emailID, string password, string token, string search)
        {
            APIMainData aPIMainData = new APIMainData();
            aPIMainData.Message = "Please try again";
            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
            string errmsg = "";
            try
            {
                if (string.IsNullOrEmpty(imei) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(token) ||
                    string.IsNullOrEmpty(search) || string.IsNullOrEmpty(emailID))
                {
                    aPIMainData.Message = "Invalid parameters.";
                    aPIMainData.ShResult = (int)ResponseCodeAPI.ParametersMissing;
                    return Json(aPIMainData);
                }
                else
                {
                    AppUserLogin appUserLogin = new AppUserLogin();
                    appUserLogin.emailID = emailID;
                    appUserLogin.imei = imei;
                    appUserLogin.token = token;
                    if (appUserLogin.checkLoginStatus(ref errmsg))
                    {
                        ReprintDetailsMain reprintDetailsMain = new ReprintDetailsMain();
                        reprintDetailsMain.Reprintlist = new List<ReprintRequestDetails>();
                        List<ReprintRequestDetails> allrequests = new List<ReprintRequestDetails>();
                        // The search value goes straight to the helper with no site filter applied
                        // here, and the list is filled by ref.
                        if (appUserLogin.getReprintVehicleRequests(ref allrequests,search, ref errmsg))
                        {
                            reprintDetailsMain.Reprintlist= allrequests;
                            aPIMainData.Message = "Out request generated";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.Success;
                            aPIMainData.Data = reprintDetailsMain;
                            aPIMainData.Token = appUserLogin.token;
                        }
                        else
                        {
                            aPIMainData.Message = "Parking rate details not found.";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                        }
                    }
                    else
                    {
                        aPIMainData.Message = "Login failed, please check password and email id.";
                        aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                    }

                }
            }
            catch (Exception ex)
            {
            }
            return Json(aPIMainData);
        }

        /// <summary>
        /// Returns the request records made by one user after a session check, wrapped under
        /// "Userlist". There is no verb attribute, so GET requests are refused when the JSON result
        /// is written.
        /// </summary>
        public ActionResult getUserDetailsReport(string imei, string emailID, string password, string token, string siteId, string deviceId,string userId)
        {
            APIMainData aPIMainData = new APIMainData();
            aPIMainData.Message = "Please try again";
            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
            string errmsg = "";
            try
            {
                // siteId and deviceId must be non-empty, but only userId is passed to the lookup
                // below.
                if (string.IsNullOrEmpty(imei) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(token) ||
                    string.IsNullOrEmpty(siteId) || string.IsNullOrEmpty(deviceId)|| string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(emailID))
                {
                    aPIMainData.Message = "Invalid parameters.";
                    aPIMainData.ShResult = (int)ResponseCodeAPI.ParametersMissing;
                    return Json(aPIMainData);
                }
                else
                {
                    AppUserLogin appUserLogin = new AppUserLogin();
                    appUserLogin.emailID = emailID;
                    appUserLogin.imei = imei;
                    appUserLogin.token = token;
                    if (appUserLogin.checkLoginStatus(ref errmsg))
                    {
                        UserDetaisDetailsMain reprintDetailsMain = new UserDetaisDetailsMain();
                        reprintDetailsMain.Userlist = new List<UserRequestDetails>();
                        List<UserRequestDetails> allrequests = new List<UserRequestDetails>();
                        // A false return is reported as "Parking rate details not found.", the
                        // generic failure text these report actions share.
                        if (appUserLogin.getDetailsRequestsByUserID(ref allrequests, userId, ref errmsg))
                        {
                            reprintDetailsMain.Userlist = allrequests;
                            aPIMainData.Message = "Out request generated";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.Success;
                            aPIMainData.Data = reprintDetailsMain;
                            aPIMainData.Token = appUserLogin.token;
                        }
                        else
                        {
                            aPIMainData.Message = "Parking rate details not found.";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                        }
                    }
                    else
                    {
                        aPIMainData.Message = "Login failed, please check password and email id.";
                        aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                    }

                }
            }
            catch (Exception ex)
            {
            }
            return Json(aPIMainData);
        }

        /// <summary>
        /// Records a vehicle exit found by receipt number, such as one scanned from a printed QR
        /// code, rather than by vehicle number. After resolving the vehicle it follows the same
        /// steps as vehicleOutRequest, but saves through saveVehicleOutQRDetails.
        /// </summary>
        [HttpPost]
        public ActionResult vehicleOutQRRequest(string imei, string emailID, string password, string token,  string ReceiptNo, string siteId, string deviceId, string userId, string isPrepaid)
        {
            APIMainData aPIMainData = new APIMainData();
            aPIMainData.Message = "Please try again";
            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
            string errmsg = "";
            try
            {
                // Only the receipt number and the session values are required. The vehicle number
                // is not sent, because it is derived from the receipt.
                if (string.IsNullOrEmpty(imei) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(token) ||
                    string.IsNullOrEmpty(ReceiptNo) || string.IsNullOrEmpty(emailID))
                {
                    aPIMainData.Message = "Invalid parameters.";
                    aPIMainData.ShResult = (int)ResponseCodeAPI.ParametersMissing;
                    return Json(aPIMainData);
                }
                else
                {
                    AppUserLogin appUserLogin = new AppUserLogin();
                    appUserLogin.emailID = emailID;
                    appUserLogin.imei = imei;
                    appUserLogin.token = token;
                    if (appUserLogin.checkLoginStatus(ref errmsg))
                    {
                        // Same prepaid normalization as the other exit path. For example, "false"
                        // in any casing gives "0" and "1" gives "1".
                        if (isPrepaid == null || isPrepaid == "" || isPrepaid.ToLower() == "false" || isPrepaid == "0")
                        {
                            isPrepaid = "0";
                        }
                        else
                        {
                            isPrepaid = "1";
                        }
                        InRequestDetails inRequestDetails = new InRequestDetails();
                        inRequestDetails.deviceId = deviceId;
                        inRequestDetails.idUser = userId;
                        inRequestDetails.isPrepaid = isPrepaid;
                        inRequestDetails.outTime = "";
                        inRequestDetails.siteId = siteId;
                        inRequestDetails.receiptNumber = ReceiptNo;
                        // The chain must stay in this order: the receipt finds the parking request
                        // id, that id finds the vehicle number, and the id together with the
                        // number finds the rate id. A receipt with no match feeds whatever the
                        // helper returns into each later step.
                        inRequestDetails.idParkingRequest = appUserLogin.getPakingIDReceipt(inRequestDetails.receiptNumber, ref errmsg);
                        inRequestDetails.vehNo = appUserLogin.getPakingIDVehicleNum(inRequestDetails.idParkingRequest, ref errmsg);
                        string rateID = appUserLogin.getRateID(inRequestDetails.idParkingRequest, inRequestDetails.vehNo, ref errmsg);
                        // A null rate id converts to 0, while non-numeric text throws and ends in
                        // the default failure reply.
                        inRequestDetails.idRate = Convert.ToInt32(rateID);
                        inRequestDetails.siteName = appUserLogin.getSiteName(inRequestDetails.siteId, ref errmsg);
                        inRequestDetails.siteType = appUserLogin.getSiteType(inRequestDetails.siteId, ref errmsg);
                        inRequestDetails.device = appUserLogin.getDevice(inRequestDetails.deviceId, ref errmsg);
                        inRequestDetails.siteaddress = appUserLogin.getSiteAddress(inRequestDetails.siteId, ref errmsg);
                        inRequestDetails.siteGst = appUserLogin.getSiteGST(inRequestDetails.siteId, ref errmsg);
                        inRequestDetails.freeMinutes = appUserLogin.getFreeminute(rateID, inRequestDetails.siteId, ref errmsg);
                        inRequestDetails.InitialTime = appUserLogin.getInitialTime(rateID, inRequestDetails.siteId, ref errmsg);
                        inRequestDetails.InitialAmount = appUserLogin.getInitialAmount(rateID, inRequestDetails.siteId, ref errmsg);
                        inRequestDetails.SubsequentRate = appUserLogin.getSubsequntAmount(rateID, ref errmsg);
                        inRequestDetails.SubsequentTime = appUserLogin.getSubsequntTime(rateID, ref errmsg);
                        inRequestDetails.isPrint = "0";
                        // The vehicle type is read from stored data for this site and the derived
                        // vehicle number. It must be resolved before the pass-holder lookups that
                        // use it as a key.
                        inRequestDetails.vehType = appUserLogin.getpassvehicleType(inRequestDetails.siteId, inRequestDetails.vehNo, ref errmsg);
                        inRequestDetails.passholderName = appUserLogin.getpassHoldername(inRequestDetails.vehNo, inRequestDetails.vehType, ref errmsg);
                        inRequestDetails.passType = appUserLogin.getpassTypename(inRequestDetails.vehNo, inRequestDetails.vehType, ref errmsg);
                        inRequestDetails.passholdercompanyName = appUserLogin.getpassholdercompanyName(inRequestDetails.vehNo, inRequestDetails.vehType, ref errmsg);
                        inRequestDetails.passholderdesignation = appUserLogin.getholderdesignation(inRequestDetails.vehNo, inRequestDetails.vehType, ref errmsg);
                        inRequestDetails.startdate = appUserLogin.getpassStartdate(inRequestDetails.vehNo, inRequestDetails.vehType, ref errmsg);
                        inRequestDetails.Enddate = appUserLogin.getpassEnddate(inRequestDetails.vehNo, inRequestDetails.vehType, ref errmsg);

                        // Same reformatting as the other ticket actions: if either date differs
                        // from "-", both are parsed, and a lone "-" makes the parse throw.
                        if ((inRequestDetails.startdate != "-") || (inRequestDetails.Enddate != "-"))
                        {
                            var date = Convert.ToDateTime(inRequestDetails.startdate);
                            inRequestDetails.startdate = date.ToString("dd/MM/yyyy");
                            var edate = Convert.ToDateTime(inRequestDetails.Enddate);
                            inRequestDetails.Enddate = edate.ToString("dd/MM/yyyy");
                        }
                        // A failed save returns the generic rate message. A successful save
                        // returns the record with isPrint "1" whichever prepaid value was used.
                        if (appUserLogin.saveVehicleOutQRDetails(inRequestDetails, ref errmsg))
                        {
                            if (isPrepaid == "0")
                            {
                                inRequestDetails.isPrint = "1";
                            }
                            inRequestDetails.isPrint = "1";
                            aPIMainData.Message = "Out request generated";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.Success;
                            aPIMainData.Data = inRequestDetails;
                            aPIMainData.Token = appUserLogin.token;
                        }
                        else
                        {
                            aPIMainData.Message = "Parking rate details not found.";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                        }
                    }
                    else
                    {
                        aPIMainData.Message = "Login failed, please check password and email id.";
                        aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                    }

                }
            }
            catch (Exception ex)
            {
            }
            return Json(aPIMainData);
        }

        /// <summary>
        /// Returns per-user sale counts for one user after a session check, wrapped in
        /// UserSaleDetails under "UserSalelist". The method has no verb attribute.
        /// </summary>
        public ActionResult getUserDetailsCountReport(string imei, string emailID, string password, string token, string siteId, string deviceId, string userId)
        {
            APIMainData aPIMainData = new APIMainData();
            aPIMainData.Message = "Please try again";
            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
            string errmsg = "";
            try
            {
                // Seven values are required, but only userId feeds the count lookup; siteId and
                // deviceId serve only as validation.
                if (string.IsNullOrEmpty(imei) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(token) ||
                    string.IsNullOrEmpty(siteId) || string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(emailID))
                {
                    aPIMainData.Message = "Invalid parameters.";
                    aPIMainData.ShResult = (int)ResponseCodeAPI.ParametersMissing;
                    return Json(aPIMainData);
                }
                else
                {
                    AppUserLogin appUserLogin = new AppUserLogin();
                    appUserLogin.emailID = emailID;
                    appUserLogin.imei = imei;
                    appUserLogin.token = token;
                    if (appUserLogin.checkLoginStatus(ref errmsg))
                    {
                        UserSaleDetails userSaleDetails = new UserSaleDetails();
                        userSaleDetails.UserSalelist = new List<UserSaleDetails1>();
                        List<UserSaleDetails1> allsalerequests = new List<UserSaleDetails1>();
                        // The list is filled by ref. On a false return the reply keeps
                        // CodeException, and the pre-built empty UserSalelist is not sent.
                        if (appUserLogin.getDetailsCountRequestsByUserID(ref allsalerequests, userId, ref errmsg))
                        {
                            userSaleDetails.UserSalelist = allsalerequests;
                            aPIMainData.Message = "Out request generated";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.Success;
                            aPIMainData.Data = userSaleDetails;
                            aPIMainData.Token = appUserLogin.token;
                        }
                        else
                        {
                            aPIMainData.Message = "Parking rate details not found.";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                        }
                    }
                    else
                    {
                        aPIMainData.Message = "Login failed, please check password and email id.";
                        aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                    }

                }
            }
            catch (Exception ex)
            {
            }
            return Json(aPIMainData);
        }

        /// <summary>
        /// Returns sale counts for one site after a session check, wrapped in SiteSaleDetails under
        /// "SaleCountlist". The method has no verb attribute.
        /// </summary>
        public ActionResult getSiteDetailsCountReport(string imei, string emailID, string password, string token, string siteId,string userId)
        {
            APIMainData aPIMainData = new APIMainData();
            aPIMainData.Message = "Please try again";
            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
            string errmsg = "";
            try
            {
                if (string.IsNullOrEmpty(imei) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(token) ||
                    string.IsNullOrEmpty(siteId) || string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(emailID))
                {
                    aPIMainData.Message = "Invalid parameters.";
                    aPIMainData.ShResult = (int)ResponseCodeAPI.ParametersMissing;
                    return Json(aPIMainData);
                }
                else
                {
                    // userId must be non-empty, but the count lookup below is keyed only by
                    // siteId.
                    AppUserLogin appUserLogin = new AppUserLogin();
                    appUserLogin.emailID = emailID;
                    appUserLogin.imei = imei;
                    appUserLogin.token = token;
                    if (appUserLogin.checkLoginStatus(ref errmsg))
                    {
                        SiteSaleDetails siteSaleDetails = new SiteSaleDetails();
                        siteSaleDetails.SaleCountlist = new List<SiteSaleDetails1>();
                        List<SiteSaleDetails1> allsalerequests = new List<SiteSaleDetails1>();
                        // The site id comes from the client, unlike getRequests, which resolves it
                        // from the account. A false return gives the shared "Parking rate details
                        // not found." reply.
                        if (appUserLogin.getDetailsCountRequestsBySiteID(ref allsalerequests, siteId, ref errmsg))
                        {
                            siteSaleDetails.SaleCountlist = allsalerequests;
                            aPIMainData.Message = "Out request generated";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.Success;
                            aPIMainData.Data = siteSaleDetails;
                            aPIMainData.Token = appUserLogin.token;
                        }
                        else
                        {
                            aPIMainData.Message = "Parking rate details not found.";
                            aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                        }
                    }
                    else
                    {
                        aPIMainData.Message = "Login failed, please check password and email id.";
                        aPIMainData.ShResult = (int)ResponseCodeAPI.CodeException;
                    }

                }
            }
            catch (Exception ex)
            {
            }
            // As in every action, an exception caught above leaves aPIMainData as it was at that
            // moment, which on this path is the failure default.
            return Json(aPIMainData);
        }
    }
}
