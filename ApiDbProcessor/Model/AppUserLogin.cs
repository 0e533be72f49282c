/*
 * Holds one handheld session's identity and runs each app action against the database as a stored
 * procedure call. Every call goes through Fill, which opens a fresh connection and returns the
 * result rows. Most calls go through Value, which reads one column of the first row as text and
 * turns a failure into errmsg plus "". Log-in runs in order: the e-mail check, then the
 * credentials check that sets userId, then the site and device check that sets siteId and deviceId
 * and stores whatever token was assigned beforehand. Later requests are matched on emailID, imei
 * and token by checkLoginStatus. Vehicle out re-reads the open transaction, prices the stay with
 * ParkingAmount from rate slab values on the request, and writes the out time and amount.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace ApiDbProcessor.Model
{
    /// <summary>
    /// The handheld app's session (e-mail, IMEI, token) and every database call of the app API.
    /// Each call opens its own connection from the "DBConnection" string and runs one stored
    /// procedure (db/procedures/api.sql). On a successful log-in the object itself is the JSON
    /// sent back, so its public properties are what the app keeps: the user, site and device ids
    /// it sends with later requests.
    /// </summary>
    public class AppUserLogin
    {
        /// <summary>
        /// Read when each instance is constructed. The indexer returns null when there is no
        /// "DBConnection" entry, and then ToString throws, so construction itself fails.
        /// </summary>
        private string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();

        /// <summary>
        /// emailID and imei, together with token, identify the session in checkLoginStatus,
        /// logoutUser and the site and device check.
        /// </summary>
        public string emailID { get; set; }
        public string imei { get; set; }
        /// <summary>
        /// Sent only by checkAppUserIsValidLoginCredentials; getsiteidemail takes its own password
        /// argument instead.
        /// </summary>
        public string password { get; set; }
        /// <summary>
        /// Sent unchanged: it is stored by the site and device check, and matched by
        /// checkLoginStatus and logoutUser, so it must be assigned before those calls.
        /// </summary>
        public string token { get; set; }
        /// <summary>
        /// Set by the credentials check, then overwritten with the row's User_ID by the site and
        /// device check.
        /// </summary>
        public string userId { get; set; }
        /// <summary>
        /// siteId and deviceId are set only by checkSiteAndDeviceRegistrationDetailsForTheUser.
        /// </summary>
        public string siteId { get; set; }
        public string deviceId { get; set; }

        #region Log-in and session

        /// <summary>True when an active user logs in with this e-mail.</summary>
        public bool checkAppUserExistsOrNot(string emailID, ref string errmsg)
        {
            // A database failure also returns false, and only the errmsg text tells it apart from
            // an unregistered address.
            try
            {
                // The emailID parameter hides the property of the same name, so the argument is
                // checked, not the session's e-mail.
                DataTable dt = Fill("API_CheckAppUser", ("@EmailID", emailID));
                // Any row counts as registered; none of its columns are read.
                if (dt.Rows.Count > 0)
                {
                    return true;
                }
                errmsg = "Email id is not registered.";
                return false;
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                return false;
            }
        }

        /// <summary>A new session token; stored by checkSiteAndDeviceRegistrationDetailsForTheUser.</summary>
        public string generateTokenForTheCustomer()
        {
            // The "N" format gives 32 hex digits with no hyphens. Each call yields a new value,
            // and nothing is stored here.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>Checks emailID and password of an active user and keeps the user's id.</summary>
        public bool checkAppUserIsValidLoginCredentials(ref string errmsg)
        {
            try
            {
                // Unlike checkAppUserExistsOrNot, this reads the emailID and password properties.
                DataTable dt = Fill("API_AppUserLogin", ("@EmailID", emailID), ("@Password", password));
                if (dt.Rows.Count > 0)
                {
                    // Only the first row is used. Text turns a DBNull User_ID into "".
                    userId = Text(dt.Rows[0]["User_ID"]);
                    return true;
                }
                errmsg = "Invalid email id or password.";
                return false;
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// True when the device with this IMEI is allocated to the user at one of the user's
        /// sites; keeps the site and device and stores the session token for them.
        /// </summary>
        public bool checkSiteAndDeviceRegistrationDetailsForTheUser()
        {
            try
            {
                // When several allocations match the e-mail and IMEI, only the first row is used.
                DataTable dt = Fill("API_GetUserSiteDevice", ("@EmailID", emailID), ("@IMEI", imei));
                if (dt.Rows.Count == 0)
                {
                    // There is no errmsg here, so the caller cannot tell a missing allocation from
                    // a failure caught below.
                    return false;
                }
                // The three ids are set before the token is saved. If the save throws, they stay
                // set even though the method returns false.
                userId = Text(dt.Rows[0]["User_ID"]);
                siteId = Text(dt.Rows[0]["Site_ID"]);
                deviceId = Text(dt.Rows[0]["DeviceID"]);
                // The rows returned by the save are ignored; only an exception makes log-in fail
                // at this step.
                Fill("API_SaveAppToken", ("@EmailID", emailID), ("@IMEI", imei), ("@Token", token),
                    ("@UserID", userId), ("@SiteID", siteId), ("@DeviceID", deviceId));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>True when emailID + imei + token is a session that has not been logged out.</summary>
        public bool checkLoginStatus(ref string errmsg)
        {
            try
            {
                // A row is returned only when all three values match a stored session.
                DataTable dt = Fill("API_CheckAppToken", ("@EmailID", emailID), ("@IMEI", imei), ("@Token", token));
                if (dt.Rows.Count > 0)
                {
                    return true;
                }
                errmsg = "Session expired, please log in again.";
                return false;
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                return false;
            }
        }

        /// <summary>Ends the session: the token is cleared.</summary>
        public bool logoutUser(ref string errmsg)
        {
            // Value gives "" both when no row comes back and on failure, and ToInt("") is 0, so
            // both read as false. errmsg is set only on failure.
            string result = Value("API_AppLogout", "Result", ref errmsg, ("@EmailID", emailID), ("@IMEI", imei), ("@Token", token));
            return ToInt(result) > 0;
        }

        /// <summary>The site of the user's device (this imei), from e-mail and password.</summary>
        public string getsiteidemail(string emailID, string password, ref string errmsg)
        {
            // The emailID parameter hides the property, but imei is the session's property.
            return Value("API_GetSiteIDByEmail", "Site_ID", ref errmsg, ("@EmailID", emailID), ("@Password", password), ("@IMEI", imei));
        }

        #endregion

        #region Lists

        /// <summary>
        /// Rows are appended to the caller's list, which is changed but never reassigned. Items
        /// already in it count toward Found, so a non-empty list passed in gives true even when the
        /// site has no rows.
        /// </summary>
        public bool getVehicleTypesRatesBySite(string siteId, ref string errmsg, ref List<VehicleTypesModel> list)
        {
            try
            {
                // Every column is stored as text through Text: numbers in invariant format, nulls
                // as "".
                DataTable dt = Fill("API_GetVehicleTypeRates", ("@SiteID", siteId));
                foreach (DataRow row in dt.Rows)
                {
                    list.Add(new VehicleTypesModel
                    {
                        vehTypeId = Text(row["VehicleType_ID"]),
                        vehType = Text(row["Vehicles_Type"]),
                        rateId = Text(row["Rate_ID"]),
                        rate = Text(row["R_Amount"]),
                        siteType = Text(row["SiteTypename"]),
                        freeMinutes = Text(row["Free_Minutes"]),
                        InitialTime = Text(row["InitialTime"]),
                        InitialAmount = Text(row["InitialAmount"]),
                        SubsequentTime = Text(row["SubsequentTime"]),
                        SubsequentRate = Text(row["SubsequentRate"])
                    });
                }
                // True only when the list ends up non-empty; otherwise errmsg becomes "No records
                // found.".
                return Found(list.Count, ref errmsg);
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Same pattern as getVehicleTypesRatesBySite: rows are appended to the given list as text,
        /// and the result follows the list's final count.
        /// </summary>
        public bool getPenaltyTypesRatesBySite(string siteId, ref string errmsg, ref List<PenaltyTypesModel> list)
        {
            try
            {
                DataTable dt = Fill("API_GetPenaltyTypes", ("@SiteID", siteId));
                foreach (DataRow row in dt.Rows)
                {
                    list.Add(new PenaltyTypesModel
                    {
                        penaltyId = Text(row["Penalty_ID"]),
                        penaltyType = Text(row["Penalty_Type"]),
                        penaltyrate = Text(row["Charges"]),
                        reason = Text(row["Reason"])
                    });
                }
                return Found(list.Count, ref errmsg);
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Same append-and-count pattern. passAmonut is filled from the Amount column.
        /// </summary>
        public bool getPassTypesRatesBySite(string siteId, ref string errmsg, ref List<passTypesModel> list)
        {
            try
            {
                DataTable dt = Fill("API_GetPassTypes", ("@SiteID", siteId));
                foreach (DataRow row in dt.Rows)
                {
                    list.Add(new passTypesModel
                    {
                        passId = Text(row["Pass_ID"]),
                        passType = Text(row["Pass_Type"]),
                        vehTypeId = Text(row["VehicleType_ID"]),
                        vehicleType = Text(row["Vehicles_Type"]),
                        passAmonut = Text(row["Amount"]),
                        passvalidity = Text(row["Validity"]),
                        passValiditydays = Text(row["ValidityDays"])
                    });
                }
                return Found(list.Count, ref errmsg);
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The parking requests of the site whose vehicle or receipt number contains search;
        /// type "in" gives the vehicles still parked, "out" those gone, anything else all.
        /// </summary>
        public bool getVehicleRequests(ref List<RequestDetails> list, string type, string search, ref string errmsg, string siteId)
        {
            try
            {
                // type and search are passed through unchanged; the procedure does the filtering
                // and the in/out selection.
                DataTable dt = Fill("API_GetVehicleRequests", ("@SiteID", siteId), ("@Type", type), ("@Search", search));
                foreach (DataRow row in dt.Rows)
                {
                    list.Add(new RequestDetails
                    {
                        idParkingRequest = Text(row["ID"]),
                        receiptNumber = Text(row["ReceiptNumber"]),
                        vehNo = Text(row["Vehicle_No"]),
                        vehType = Text(row["Vehicles_Type"]),
                        inTime = Text(row["InTime"]),
                        outTime = Text(row["OutTime"]),
                        rate = Text(row["ParkingAmount"]),
                        isPrepaid = Text(row["IsPrepaid"])
                    });
                }
                return Found(list.Count, ref errmsg);
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                return false;
            }
        }

        /// <summary>The receipts whose receipt or vehicle number contains search, newest first.</summary>
        public bool getReprintVehicleRequests(ref List<ReprintRequestDetails> list, string search, ref string errmsg)
        {
            try
            {
                // Only search is sent; no site, user or device narrows the receipts.
                DataTable dt = Fill("API_GetReprintRequests", ("@Search", search));
                foreach (DataRow row in dt.Rows)
                {
                    list.Add(new ReprintRequestDetails
                    {
                        idParkingRequest = Text(row["ID"]),
                        receiptNumber = Text(row["ReceiptNumber"]),
                        vehNo = Text(row["Vehicle_No"]),
                        vehType = Text(row["Vehicles_Type"]),
                        inTime = Text(row["InTime"]),
                        outTime = Text(row["OutTime"]),
                        rate = Text(row["ParkingAmount"]),
                        isPrepaid = Text(row["IsPrepaid"]),
                        siteName = Text(row["Site_Name"]),
                        siteaddress = Text(row["Address"]),
                        siteGst = Text(row["GSTNumber"]),
                        device = Text(row["DeviceName"])
                    });
                }
                return Found(list.Count, ref errmsg);
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                return false;
            }
        }

        /// <summary>The parking requests the operator took in or let out.</summary>
        public bool getDetailsRequestsByUserID(ref List<UserRequestDetails> list, string userId, ref string errmsg)
        {
            try
            {
                // Uses the userId argument, not the session's userId property.
                DataTable dt = Fill("API_GetRequestsByUserID", ("@UserID", userId));
                foreach (DataRow row in dt.Rows)
                {
                    list.Add(new UserRequestDetails
                    {
                        receiptNumber = Text(row["ReceiptNumber"]),
                        vehNo = Text(row["Vehicle_No"]),
                        vehType = Text(row["Vehicles_Type"]),
                        inTime = Text(row["InTime"]),
                        outTime = Text(row["OutTime"]),
                        rate = Text(row["ParkingAmount"])
                    });
                }
                return Found(list.Count, ref errmsg);
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                return false;
            }
        }

        /// <summary>Per vehicle type: vehicles the operator took in, let out, and the amount taken.</summary>
        public bool getDetailsCountRequestsByUserID(ref List<UserSaleDetails1> list, string userId, ref string errmsg)
        {
            try
            {
                // The procedure returns one row per vehicle type; the counts and total arrive
                // already aggregated.
                DataTable dt = Fill("API_GetSaleCountByUserID", ("@UserID", userId));
                foreach (DataRow row in dt.Rows)
                {
                    list.Add(new UserSaleDetails1
                    {
                        vehType = Text(row["Vehicles_Type"]),
                        inCount = Text(row["InCount"]),
                        outCount = Text(row["OutCount"]),
                        totalAmount = Text(row["TotalAmount"])
                    });
                }
                return Found(list.Count, ref errmsg);
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                return false;
            }
        }

        /// <summary>Per vehicle type: vehicles in and out at the site, and the amount taken.</summary>
        public bool getDetailsCountRequestsBySiteID(ref List<SiteSaleDetails1> list, string siteId, ref string errmsg)
        {
            try
            {
                // Same shape as the per-user count, keyed by site instead of operator.
                DataTable dt = Fill("API_GetSaleCountBySiteID", ("@SiteID", siteId));
                foreach (DataRow row in dt.Rows)
                {
                    list.Add(new SiteSaleDetails1
                    {
                        vehType = Text(row["Vehicles_Type"]),
                        inCount = Text(row["InCount"]),
                        outCount = Text(row["OutCount"]),
                        totalAmount = Text(row["TotalAmount"])
                    });
                }
                return Found(list.Count, ref errmsg);
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                return false;
            }
        }

        #endregion

        #region Receipt header: site, device, numbers

        /// <summary>
        /// Each site field is a separate call to the same procedure, so a receipt header with name,
        /// type, address and GST costs four round trips.
        /// </summary>
        public string getSiteName(string siteId, ref string errmsg)
        {
            return Value("API_GetSiteDetails", "Site_Name", ref errmsg, ("@SiteID", siteId));
        }

        public string getSiteType(string siteId, ref string errmsg)
        {
            return Value("API_GetSiteDetails", "SiteType", ref errmsg, ("@SiteID", siteId));
        }

        public string getSiteAddress(string siteId, ref string errmsg)
        {
            return Value("API_GetSiteDetails", "Address", ref errmsg, ("@SiteID", siteId));
        }

        public string getSiteGST(string siteId, ref string errmsg)
        {
            return Value("API_GetSiteDetails", "GSTNumber", ref errmsg, ("@SiteID", siteId));
        }

        public string getDevice(string deviceId, ref string errmsg)
        {
            // Gives "" when the device id matches no row or the call fails.
            return Value("API_GetDeviceDetails", "DeviceName", ref errmsg, ("@DeviceID", deviceId));
        }

        /// <summary>The next receipt number of the site: its receipt prefix and a running number.</summary>
        public string getReceiptNumber(string siteId, ref string errmsg)
        {
            // The number is built by the procedure. "" means no row or a failure, and errmsg tells
            // the two apart.
            return Value("API_GetNextReceiptNumber", "ReceiptNumber", ref errmsg, ("@SiteID", siteId));
        }

        public string getPenaltyNumber(string siteId, ref string errmsg)
        {
            return Value("API_GetNextPenaltyNumber", "PenaltyNumber", ref errmsg, ("@SiteID", siteId));
        }

        public string getPassNumber(string siteId, ref string errmsg)
        {
            return Value("API_GetNextPassNumber", "PassNumber", ref errmsg, ("@SiteID", siteId));
        }

        #endregion

        #region Rate slabs

        /// <summary>
        /// siteId is accepted but not sent; the slab is looked up by rateId alone. The same holds
        /// for the initial amount and initial time getters.
        /// </summary>
        public string getFreeminute(string rateId, string siteId, ref string errmsg)
        {
            return Value("API_GetRateSlabs", "Free_Minutes", ref errmsg, ("@Rate_ID", rateId));
        }

        public string getInitialAmount(string rateId, string siteId, ref string errmsg)
        {
            return Value("API_GetRateSlabs", "InitialAmount", ref errmsg, ("@Rate_ID", rateId));
        }

        public string getInitialTime(string rateId, string siteId, ref string errmsg)
        {
            return Value("API_GetRateSlabs", "InitialTime", ref errmsg, ("@Rate_ID", rateId));
        }

        /// <summary>
        /// Same procedure, different column. Each slab field needs its own call.
        /// </summary>
        public string getSubsequntAmount(string rateId, ref string errmsg)
        {
            return Value("API_GetRateSlabs", "SubsequentRate", ref errmsg, ("@Rate_ID", rateId));
        }

        public string getSubsequntTime(string rateId, ref string errmsg)
        {
            return Value("API_GetRateSlabs", "SubsequentTime", ref errmsg, ("@Rate_ID", rateId));
        }

        #endregion

        #region The vehicle's pass (printed on parking receipts)

        /// <summary>
        /// Each pass field is a separate call keyed by vehicle number and vehicle type.
        /// </summary>
        public string getpassHoldername(string vehNo, string vehType, ref string errmsg)
        {
            return Value("API_GetVehiclePass", "PassHolderName", ref errmsg, ("@VehNo", vehNo), ("@VehType", vehType));
        }

        public string getpassTypename(string vehNo, string vehType, ref string errmsg)
        {
            return Value("API_GetVehiclePass", "Pass_Type", ref errmsg, ("@VehNo", vehNo), ("@VehType", vehType));
        }

        public string getpassholdercompanyName(string vehNo, string vehType, ref string errmsg)
        {
            return Value("API_GetVehiclePass", "CompanyName", ref errmsg, ("@VehNo", vehNo), ("@VehType", vehType));
        }

        public string getholderdesignation(string vehNo, string vehType, ref string errmsg)
        {
            return Value("API_GetVehiclePass", "Designation", ref errmsg, ("@VehNo", vehNo), ("@VehType", vehType));
        }

        /// <summary>Start date (yyyy-MM-dd) of the vehicle's latest pass, "-" when it has none.</summary>
        public string getpassStartdate(string vehNo, string vehType, ref string errmsg)
        {
            string date = Value("API_GetVehiclePass", "StartDate", ref errmsg, ("@VehNo", vehNo), ("@VehType", vehType));
            // "" from a missing row, a failure or a null column becomes "-" for printing.
            return date == "" ? "-" : date;
        }

        /// <summary>End date (yyyy-MM-dd) of the vehicle's latest pass, "-" when it has none.</summary>
        public string getpassEnddate(string vehNo, string vehType, ref string errmsg)
        {
            string date = Value("API_GetVehiclePass", "EndDate", ref errmsg, ("@VehNo", vehNo), ("@VehType", vehType));
            return date == "" ? "-" : date;
        }

        /// <summary>Id of the vehicle's latest pass at the site.</summary>
        public string getmaxPassID(ref string errmsg, string siteId, string idUser, string vehNo)
        {
            // The operator id is sent along with the site and vehicle. "" means no pass or a
            // failure.
            return Value("API_GetSitePass", "PassID", ref errmsg, ("@SiteID", siteId), ("@UserID", idUser), ("@VehNo", vehNo));
        }

        #endregion

        #region Vehicle in and out

        /// <summary>Writes the parking transaction of a vehicle coming in; keeps its id.</summary>
        public bool saveParkingInRequest(InRequestDetails details, ref string errmsg)
        {
            // All fields of details are sent as they arrive, as strings; the procedure does any
            // conversion.
            string result = Value("API_SaveParkingIn", "Result", ref errmsg,
                ("@SiteID", details.siteId), ("@DeviceID", details.deviceId), ("@UserID", details.idUser),
                ("@Rate_ID", details.idRate), ("@Vehicle_No", details.vehNo), ("@PassID", details.passID),
                ("@InTime", details.inTime), ("@IsPrepaid", details.isPrepaid), ("@Amount", details.rate),
                ("@ReceiptNumber", details.receiptNumber));
            // A positive number is taken as the new transaction id. Zero, negative, non-numeric or
            // "" mean failure, and errmsg is set only when an exception occurred.
            if (ToInt(result) > 0)
            {
                details.idParkingRequest = result;
                return true;
            }
            return false;
        }

        /// <summary>Id of the latest parking transaction of the vehicle that is not closed yet.</summary>
        public string getPakingIDVehicle(string vehNo, ref string errmsg)
        {
            // "" when the vehicle has no open transaction or the call fails.
            return Value("API_GetOpenParkingByVehicle", "ID", ref errmsg, ("@VehNo", vehNo));
        }

        /// <summary>Id of the parking transaction of the receipt number (the scanned QR code).</summary>
        public string getPakingIDReceipt(string receiptNumber, ref string errmsg)
        {
            return Value("API_GetParkingByReceipt", "ID", ref errmsg, ("@ReceiptNumber", receiptNumber));
        }

        public string getPakingIDVehicleNum(string idParkingRequest, ref string errmsg)
        {
            // Reads the vehicle number of the transaction with this id, despite the method's name.
            return Value("API_GetParkingDetails", "Vehicle_No", ref errmsg, ("@ParkingID", idParkingRequest));
        }

        /// <summary>Rate id of the parking transaction; null when there is none (read as 0).</summary>
        public string getRateID(string idParkingRequest, string vehNo, ref string errmsg)
        {
            string rateId = Value("API_GetParkingDetails", "Rate_ID", ref errmsg, ("@ParkingID", idParkingRequest));
            // The caller gets null rather than "" when there is no transaction or the column is
            // empty.
            return rateId == "" ? null : rateId;
        }

        /// <summary>Vehicle type of the vehicle's latest parking transaction (at the site when given).</summary>
        public string getpassvehicleType(string siteId, string vehNo, ref string errmsg)
        {
            return Value("API_GetParkingVehicleType", "Vehicles_Type", ref errmsg, ("@SiteID", siteId), ("@VehNo", vehNo));
        }

        /// <summary>
        /// Identical to saveVehicleOutQRDetails; both hand the request to SaveVehicleOut.
        /// </summary>
        public bool saveVehicleOutDetails(InRequestDetails details, ref string errmsg)
        {
            return SaveVehicleOut(details, ref errmsg);
        }

        public bool saveVehicleOutQRDetails(InRequestDetails details, ref string errmsg)
        {
            return SaveVehicleOut(details, ref errmsg);
        }

        /// <summary>
        /// Closes the open parking transaction details.idParkingRequest: the out time is now and
        /// the amount comes from the rate slabs on details (see ParkingAmount). In time, out time,
        /// receipt number and amount (as rate) are set on details for the out receipt.
        /// </summary>
        private bool SaveVehicleOut(InRequestDetails details, ref string errmsg)
        {
            try
            {
                // The transaction is re-read so the in time comes from the database, not from the
                // app.
                DataTable dt = Fill("API_GetParkingDetails", ("@ParkingID", details.idParkingRequest));
                // An unknown id and an already closed transaction, one with a non-empty OutTime,
                // are both refused. So a second out for the same id fails.
                if (dt.Rows.Count == 0 || Text(dt.Rows[0]["OutTime"]) != "")
                {
                    errmsg = "No open parking request.";
                    return false;
                }
                // ParseExact below needs InTime as text in exactly "yyyy-MM-dd HH:mm:ss". Any
                // other form throws FormatException, which ends up in errmsg.
                string inTime = Text(dt.Rows[0]["InTime"]);
                // The out time is the server's local clock at this moment.
                DateTime outTime = DateTime.Now;
                // The slab values come from details as set by the caller, not from the
                // transaction's own Rate_ID.
                decimal amount = ParkingAmount(DateTime.ParseExact(inTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), outTime,
                    details.freeMinutes, details.InitialTime, details.InitialAmount, details.SubsequentTime, details.SubsequentRate);
                // details is updated before the save, so it holds the computed values even when
                // the save fails.
                details.inTime = inTime;
                details.outTime = outTime.ToString("yyyy-MM-dd HH:mm:ss");
                // Invariant "0.00" always writes two decimals with a dot, e.g. 50 becomes "50.00".
                details.rate = amount.ToString("0.00", CultureInfo.InvariantCulture);
                details.receiptNumber = Text(dt.Rows[0]["ReceiptNumber"]);
                // The vehicle type id is copied for the out receipt.
                details.vehTypeId = Text(dt.Rows[0]["VehicleType_ID"]);
                string result = Value("API_SaveParkingOut", "Result", ref errmsg,
                    ("@ParkingID", details.idParkingRequest), ("@OutTime", details.outTime), ("@Amount", details.rate));
                // The save returns the same positive-result convention as the in save.
                return ToInt(result) > 0;
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Nothing for a stay within the free minutes; otherwise the initial amount for the first
        /// InitialTime minutes and the subsequent amount for every started SubsequentTime minutes
        /// after them.
        /// </summary>
        private static decimal ParkingAmount(DateTime inTime, DateTime outTime, string freeMinutes, string initialTime,
            string initialAmount, string subsequentTime, string subsequentRate)
        {
            // Partial minutes round up: a stay of 61 minutes and 1 second counts as 62. A negative
            // span, when the in time is later than now, gives zero or fewer minutes.
            int minutes = (int)Math.Ceiling((outTime - inTime).TotalMinutes);
            // An empty or unparsable freeMinutes reads as 0. Example with 10 free minutes: a stay
            // of 8 minutes costs nothing.
            if (minutes <= ToInt(freeMinutes))
            {
                return 0;
            }
            // The initial amount is charged in full even for a stay shorter than InitialTime. With
            // amount 20 and InitialTime 60, a 45-minute stay costs 20.
            decimal amount = ToDecimal(initialAmount);
            int rest = minutes - ToInt(initialTime);
            // A slab of 0, empty or unparsable, leaves only the initial amount and also prevents
            // division by zero below.
            int slab = ToInt(subsequentTime);
            if (rest > 0 && slab > 0)
            {
                // Every started slab counts in full. With InitialTime 60, slab 30 and rate 10, a
                // 125-minute stay leaves 65 minutes, Ceiling(65/30)=3, so 20+30=50.
                amount += Math.Ceiling((decimal)rest / slab) * ToDecimal(subsequentRate);
            }
            return amount;
        }

        #endregion

        #region Penalties

        /// <summary>Charge of the penalty type at the site; "" when the site has no such penalty.</summary>
        public string getPenaltyrate(string siteId, string penaltyType, ref string errmsg)
        {
            // "" also when the call fails; errmsg tells the two apart.
            return Value("API_GetPenaltyRate", "Charges", ref errmsg, ("@SiteID", siteId), ("@PenaltyType", penaltyType));
        }

        /// <summary>Writes the penalty; false for the same penalty of the vehicle already issued today.</summary>
        public bool savePenaltydetails(PenaltyDetails details, ref string errmsg)
        {
            // The duplicate check is done by the procedure; a non-positive or empty Result reads
            // as false.
            string result = Value("API_SavePenalty", "Result", ref errmsg,
                ("@SiteID", details.siteId), ("@DeviceID", details.deviceId), ("@UserID", details.idUser),
                ("@VehNo", details.vehno), ("@PenaltyType", details.penaltyType), ("@NoOfTime", details.no_of_time),
                ("@Charges", details.penaltyrate), ("@PenaltyNumber", details.PenaltyNumber));
            return ToInt(result) > 0;
        }

        #endregion

        #region Passes

        /// <summary>True when the vehicle has no pass that is still valid, so a new one may be issued.</summary>
        public bool checkpassExistStatus(string vehNo, ref string errmsg)
        {
            try
            {
                // Any returned row means a valid pass exists, so a new one is refused.
                DataTable dt = Fill("API_GetActivePass", ("@VehNo", vehNo));
                return dt.Rows.Count == 0;
            }
            catch (Exception ex)
            {
                // A failure also returns false, like an existing pass; only errmsg tells them
                // apart.
                errmsg = ex.Message;
                return false;
            }
        }

        public string getPassAmountdetails(string siteId, string passType, string vehicleType, ref string errmsg)
        {
            // Amount, validity and validity days are three separate calls with the same three
            // keys.
            return Value("API_GetPassTypeDetails", "Amount", ref errmsg, ("@SiteID", siteId), ("@PassType", passType), ("@VehicleType", vehicleType));
        }

        public string getPassValiditydetails(string siteId, string passType, string vehicleType, ref string errmsg)
        {
            return Value("API_GetPassTypeDetails", "Validity", ref errmsg, ("@SiteID", siteId), ("@PassType", passType), ("@VehicleType", vehicleType));
        }

        public string getPassValidityDays(string siteId, string passType, string vehicleType, ref string errmsg)
        {
            return Value("API_GetPassTypeDetails", "ValidityDays", ref errmsg, ("@SiteID", siteId), ("@PassType", passType), ("@VehicleType", vehicleType));
        }

        /// <summary>"Expired" or "Active" for the vehicle's latest pass at the site, "-" when it has none.</summary>
        public string ViewEXPIREDPASS(ref string errmsg, string siteId, string idUser, string vehNo)
        {
            string expired = Value("API_GetSitePass", "IsExpired", ref errmsg, ("@SiteID", siteId), ("@UserID", idUser), ("@VehNo", vehNo));
            // Only the exact text "1" reads as Expired; any other non-empty value reads as Active.
            return expired == "" ? "-" : (expired == "1" ? "Expired" : "Active");
        }

        /// <summary>True when the vehicle's latest pass at the site is still valid.</summary>
        public bool GetPASSStatus(ref string errmsg, string siteId, string idUser, string vehNo)
        {
            // "-", for no pass or a failure, and "Expired" both give false.
            return ViewEXPIREDPASS(ref errmsg, siteId, idUser, vehNo) == "Active";
        }

        /// <summary>
        /// Writes the pass from its start date (yyyy-MM-dd or dd/MM/yyyy) for the validity days of
        /// the site's pass type; false when the site has no such pass type. Keeps the new pass id.
        /// </summary>
        public bool savePassdetails(PassDetails details, ref string errmsg)
        {
            try
            {
                // A third form, dd-MM-yyyy, is also accepted. A null or non-matching start date
                // throws, which ends up in errmsg.
                DateTime start = DateTime.ParseExact(details.startdate, new[] { "yyyy-MM-dd", "dd/MM/yyyy", "dd-MM-yyyy" },
                    CultureInfo.InvariantCulture, DateTimeStyles.None);
                // The start date is always sent as yyyy-MM-dd, whatever form the app used.
                string result = Value("API_SavePass", "Result", ref errmsg,
                    ("@SiteID", details.siteId), ("@DeviceID", details.deviceId), ("@UserID", details.idUser),
                    ("@VehNo", details.vehno), ("@PassType", details.passType), ("@VehicleType", details.vehicleType),
                    ("@StartDate", start.ToString("yyyy-MM-dd")), ("@PassNumber", details.PassNumber),
                    ("@HolderName", details.passholderName), ("@CompanyName", details.passholdercompanyName),
                    ("@HolderEmail", details.passholderEmail), ("@Designation", details.passholderdesignation),
                    ("@ContactNo", details.passholdercontact));
                // A positive Result is the new pass id, stored on details for the pass receipt.
                if (ToInt(result) > 0)
                {
                    details.passID = result;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                return false;
            }
        }

        #endregion

        #region Database helpers

        /// <summary>Runs the procedure and returns its first result set.</summary>
        private DataTable Fill(string procedure, params (string Name, object Value)[] parameters)
        {
            // Each call gets its own connection, disposed at the end of the using block even when
            // Fill throws.
            using (SqlConnection connection = new SqlConnection(strconnect))
            {
                SqlCommand cmd = new SqlCommand(procedure, connection);
                cmd.CommandType = CommandType.StoredProcedure;
                foreach (var parameter in parameters)
                {
                    // AddWithValue infers each SQL type from the .NET value, so every string is
                    // sent as text.
                    cmd.Parameters.AddWithValue(parameter.Name, parameter.Value);
                }
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                connection.Open();
                da.Fill(dt);
                connection.Close();
                return dt;
            }
        }

        /// <summary>One column of the procedure's first row as text; "" when there is no row.</summary>
        private string Value(string procedure, string column, ref string errmsg, params (string Name, object Value)[] parameters)
        {
            try
            {
                DataTable dt = Fill(procedure, parameters);
                // A column name the procedure does not return throws ArgumentException, which is
                // caught and gives "" with errmsg.
                return dt.Rows.Count > 0 ? Text(dt.Rows[0][column]) : "";
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                // errmsg is only written on failure, never cleared on success, so a reused
                // variable can still hold an earlier message.
                return "";
            }
        }

        /// <summary>
        /// Sets the message only for an empty result and leaves errmsg unchanged otherwise.
        /// </summary>
        private static bool Found(int count, ref string errmsg)
        {
            if (count == 0)
            {
                errmsg = "No records found.";
            }
            return count > 0;
        }

        private static string Text(object value)
        {
            // Convert.ToString turns DBNull into "" and formats numbers with a dot decimal
            // separator.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static int ToInt(string value)
        {
            int number;
            // NumberStyles.Integer allows surrounding spaces and a leading sign. "12" gives 12,
            // while "12.5", "" and null give 0.
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number : 0;
        }

        private static decimal ToDecimal(string value)
        {
            decimal number;
            // NumberStyles.Number also allows a decimal point and thousands separators, so
            // "1,250.50" gives 1250.50. Anything unparsable gives 0.
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out number) ? number : 0;
        }

        #endregion
    }
}
