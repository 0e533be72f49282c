-- =============================================================================
-- Handheld API (ApiDbProcessor.Model.AppUserLogin, used by AppServerCallController).
-- Re-runnable: every procedure is CREATE OR REPLACE. Conventions: db/schema.sql.
-- App users are Employee rows logging in with UserLogInID + Password; a session is an
-- AppSession row (e-mail, IMEI, token). Vehicle in/out write ParkingTransaction (read
-- by the portal's vehicle report); penalties and passes issued go to PenaltyReceipt
-- and PassReceipt. Rate slabs: free minutes = Free_Minutes, the first 60 minutes cost
-- R_Amount, every further started 60 minutes Extra_Hour_Charge (0 for flat rates).
-- None of these writes receives the audit trio, so none writes ActivityLog.
-- =============================================================================
SET SESSION sql_mode = 'STRICT_TRANS_TABLES,ERROR_FOR_DIVISION_BY_ZERO,NO_ENGINE_SUBSTITUTION';
USE ParkingSystem;

DELIMITER //

-- ----------------------------------------------------------------------------
-- Log-in and session
-- ----------------------------------------------------------------------------

-- checkAppUserExistsOrNot: a row when an active user logs in with this e-mail.
CREATE OR REPLACE PROCEDURE API_CheckAppUser(IN p_EmailID VARCHAR(150))
BEGIN
  SELECT User_ID
    FROM Employee
   WHERE UserLogInID = TRIM(p_EmailID)
     AND Status = 1;
END //

-- checkAppUserIsValidLoginCredentials: the active user with this e-mail and password.
CREATE OR REPLACE PROCEDURE API_AppUserLogin(
  IN p_EmailID  VARCHAR(150),
  IN p_Password VARCHAR(100)
)
BEGIN
  SELECT User_ID, User_Name, User_Type
    FROM Employee
   WHERE UserLogInID = TRIM(p_EmailID)
     AND Password = p_Password COLLATE utf8mb4_bin
     AND Status = 1;
END //

-- checkSiteAndDeviceRegistrationDetailsForTheUser: the user's active allocation of the
-- device with this IMEI at a site the user is allocated to (the latest one).
CREATE OR REPLACE PROCEDURE API_GetUserSiteDevice(
  IN p_EmailID VARCHAR(150),
  IN p_IMEI    VARCHAR(50)
)
BEGIN
  SELECT e.User_ID, e.User_Name, s.Site_ID, s.Site_Name, s.SiteType, d.DeviceID, d.DeviceName
    FROM Employee e
    JOIN DeviceAllocation da ON da.User_ID = e.User_ID AND da.Status = 1
    JOIN Device d            ON d.DeviceID = da.DeviceID AND d.Status = 1
    JOIN SiteAllocation sa   ON sa.User_ID = e.User_ID AND sa.Site_ID = da.Site_ID AND sa.Status = 1
    JOIN Site s              ON s.Site_ID = da.Site_ID AND s.Status = 1
   WHERE e.UserLogInID = TRIM(p_EmailID)
     AND e.Status = 1
     AND d.IMEINumber = TRIM(p_IMEI)
   ORDER BY da.ID DESC
   LIMIT 1;
END //

-- Log-in: the new token replaces any open session of the same e-mail on the same device.
CREATE OR REPLACE PROCEDURE API_SaveAppToken(
  IN p_EmailID  VARCHAR(150),
  IN p_IMEI     VARCHAR(50),
  IN p_Token    VARCHAR(255),
  IN p_UserID   INT,
  IN p_SiteID   INT,
  IN p_DeviceID INT
)
BEGIN
  UPDATE AppSession
     SET Status = 0, LogoutDate = NOW(3)
   WHERE EmailID = TRIM(p_EmailID) AND IMEI = TRIM(p_IMEI) AND Status = 1;
  INSERT INTO AppSession (EmailID, IMEI, Token, User_ID, Site_ID, Device_ID, LoginDate, Status)
  VALUES (TRIM(p_EmailID), TRIM(p_IMEI), p_Token, p_UserID, p_SiteID, p_DeviceID, NOW(3), 1);
END //

-- checkLoginStatus: a row while the session e-mail + IMEI + token is logged in.
CREATE OR REPLACE PROCEDURE API_CheckAppToken(
  IN p_EmailID VARCHAR(150),
  IN p_IMEI    VARCHAR(50),
  IN p_Token   VARCHAR(255)
)
BEGIN
  SELECT ID
    FROM AppSession
   WHERE EmailID = TRIM(p_EmailID) AND IMEI = TRIM(p_IMEI) AND Token = p_Token AND Status = 1;
END //

-- logoutUser: closes the session; Result = sessions closed.
CREATE OR REPLACE PROCEDURE API_AppLogout(
  IN p_EmailID VARCHAR(150),
  IN p_IMEI    VARCHAR(50),
  IN p_Token   VARCHAR(255)
)
BEGIN
  DECLARE v_Count INT;
  UPDATE AppSession
     SET Status = 0, LogoutDate = NOW(3)
   WHERE EmailID = TRIM(p_EmailID) AND IMEI = TRIM(p_IMEI) AND Token = p_Token AND Status = 1;
  SET v_Count = ROW_COUNT();
  SELECT v_Count AS Result;
END //

-- getsiteidemail: the site of the user's device with this IMEI, from e-mail and password.
CREATE OR REPLACE PROCEDURE API_GetSiteIDByEmail(
  IN p_EmailID  VARCHAR(150),
  IN p_Password VARCHAR(100),
  IN p_IMEI     VARCHAR(50)
)
BEGIN
  SELECT da.Site_ID
    FROM Employee e
    JOIN DeviceAllocation da ON da.User_ID = e.User_ID AND da.Status = 1
    JOIN Device d            ON d.DeviceID = da.DeviceID
   WHERE e.UserLogInID = TRIM(p_EmailID)
     AND e.Password = p_Password COLLATE utf8mb4_bin
     AND d.IMEINumber = TRIM(p_IMEI)
   ORDER BY da.ID DESC
   LIMIT 1;
END //

-- ----------------------------------------------------------------------------
-- Site masters for the app
-- ----------------------------------------------------------------------------

-- getVehicleTypesRatesBySite: the active rates of the site with their vehicle types.
CREATE OR REPLACE PROCEDURE API_GetVehicleTypeRates(IN p_SiteID INT)
BEGIN
  SELECT r.VehicleType_ID, vt.Vehicles_Type, r.Rate_ID, r.R_Amount, r.SiteTypename, r.Free_Minutes,
         60 AS InitialTime, r.R_Amount AS InitialAmount,
         60 AS SubsequentTime, COALESCE(r.Extra_Hour_Charge, 0) AS SubsequentRate
    FROM Rate r
    JOIN VehicleType vt ON vt.ID = r.VehicleType_ID AND vt.Status = 1
   WHERE r.Site_ID = p_SiteID AND r.Status = 1
   ORDER BY vt.Vehicles_Type;
END //

-- getFreeminute / getInitialTime / getInitialAmount / getSubsequntTime / getSubsequntAmount.
CREATE OR REPLACE PROCEDURE API_GetRateSlabs(IN p_Rate_ID INT)
BEGIN
  SELECT Free_Minutes,
         60 AS InitialTime, R_Amount AS InitialAmount,
         60 AS SubsequentTime, COALESCE(Extra_Hour_Charge, 0) AS SubsequentRate
    FROM Rate
   WHERE Rate_ID = p_Rate_ID;
END //

-- getPenaltyTypesRatesBySite.
CREATE OR REPLACE PROCEDURE API_GetPenaltyTypes(IN p_SiteID INT)
BEGIN
  SELECT Penalty_ID, Penalty_Type, Charges, Reason
    FROM Penalty
   WHERE Site_ID = p_SiteID AND Status = 1
   ORDER BY Penalty_Type;
END //

-- getPenaltyrate: the charge of the site's penalty type (no row when there is none).
CREATE OR REPLACE PROCEDURE API_GetPenaltyRate(
  IN p_SiteID      INT,
  IN p_PenaltyType VARCHAR(150)
)
BEGIN
  SELECT Charges
    FROM Penalty
   WHERE Site_ID = p_SiteID AND Penalty_Type = TRIM(p_PenaltyType) AND Status = 1;
END //

-- getPassTypesRatesBySite.
CREATE OR REPLACE PROCEDURE API_GetPassTypes(IN p_SiteID INT)
BEGIN
  SELECT p.Pass_ID, p.Pass_Type, p.VehicleType_ID, vt.Vehicles_Type, p.Amount, p.Validity, p.ValidityDays
    FROM PassType p
    JOIN VehicleType vt ON vt.ID = p.VehicleType_ID
   WHERE p.Site_ID = p_SiteID AND p.Status = 1
   ORDER BY p.Pass_Type, vt.Vehicles_Type;
END //

-- getPassAmountdetails / getPassValiditydetails / getPassValidityDays.
CREATE OR REPLACE PROCEDURE API_GetPassTypeDetails(
  IN p_SiteID      INT,
  IN p_PassType    VARCHAR(150),
  IN p_VehicleType VARCHAR(100)
)
BEGIN
  SELECT p.Amount, p.Validity, p.ValidityDays
    FROM PassType p
    JOIN VehicleType vt ON vt.ID = p.VehicleType_ID
   WHERE p.Site_ID = p_SiteID
     AND p.Pass_Type = TRIM(p_PassType)
     AND vt.Vehicles_Type = TRIM(p_VehicleType)
     AND p.Status = 1;
END //

-- getSiteName / getSiteType / getSiteAddress / getSiteGST.
CREATE OR REPLACE PROCEDURE API_GetSiteDetails(IN p_SiteID INT)
BEGIN
  SELECT Site_Name, SiteType, Address, GSTNumber
    FROM Site
   WHERE Site_ID = p_SiteID;
END //

-- getDevice.
CREATE OR REPLACE PROCEDURE API_GetDeviceDetails(IN p_DeviceID INT)
BEGIN
  SELECT DeviceName
    FROM Device
   WHERE DeviceID = p_DeviceID;
END //

-- ----------------------------------------------------------------------------
-- Receipt, penalty and pass numbers: the site's receipt prefix and a running number
-- ----------------------------------------------------------------------------

CREATE OR REPLACE PROCEDURE API_GetNextReceiptNumber(IN p_SiteID INT)
BEGIN
  SELECT CONCAT(COALESCE((SELECT ReceiptInitial FROM ReceiptInitial WHERE Site_ID = p_SiteID AND Status = 1), ''),
                LPAD((SELECT COUNT(*) + 1 FROM ParkingTransaction WHERE Site_ID = p_SiteID), 6, '0')) AS ReceiptNumber;
END //

CREATE OR REPLACE PROCEDURE API_GetNextPenaltyNumber(IN p_SiteID INT)
BEGIN
  SELECT CONCAT(COALESCE((SELECT ReceiptInitial FROM ReceiptInitial WHERE Site_ID = p_SiteID AND Status = 1), ''), 'PN',
                LPAD((SELECT COUNT(*) + 1 FROM PenaltyReceipt WHERE Site_ID = p_SiteID), 6, '0')) AS PenaltyNumber;
END //

CREATE OR REPLACE PROCEDURE API_GetNextPassNumber(IN p_SiteID INT)
BEGIN
  SELECT CONCAT(COALESCE((SELECT ReceiptInitial FROM ReceiptInitial WHERE Site_ID = p_SiteID AND Status = 1), ''), 'PS',
                LPAD((SELECT COUNT(*) + 1 FROM PassReceipt WHERE Site_ID = p_SiteID), 6, '0')) AS PassNumber;
END //

-- ----------------------------------------------------------------------------
-- Vehicle in and out (ParkingTransaction)
-- ----------------------------------------------------------------------------

-- saveParkingInRequest: a new open transaction for the rate's site and vehicle type.
-- Result = its id, 0 when the rate does not exist.
CREATE OR REPLACE PROCEDURE API_SaveParkingIn(
  IN p_SiteID        INT,
  IN p_DeviceID      INT,
  IN p_UserID        INT,
  IN p_Rate_ID       INT,
  IN p_Vehicle_No    VARCHAR(20),
  IN p_PassID        INT,
  IN p_InTime        DATETIME,
  IN p_IsPrepaid     BOOLEAN,
  IN p_Amount        VARCHAR(20),
  IN p_ReceiptNumber VARCHAR(50)
)
BEGIN
  DECLARE v_SiteID INT;
  DECLARE v_VehicleTypeID INT;
  DECLARE v_Amount DECIMAL(10,2);
  DECLARE v_ID INT DEFAULT 0;
  SELECT Site_ID, VehicleType_ID, R_Amount INTO v_SiteID, v_VehicleTypeID, v_Amount
    FROM Rate
   WHERE Rate_ID = p_Rate_ID AND Status = 1;
  IF v_SiteID IS NOT NULL THEN
    INSERT INTO ParkingTransaction (ReceiptNumber, Site_ID, Device_ID, User_ID, VehicleType_ID, Vehicle_No, Rate_ID,
                                    Rate_Amount, InTime, IsPrepaid, PassReceipt_ID, CreatedDate)
    VALUES (p_ReceiptNumber, COALESCE(NULLIF(p_SiteID, 0), v_SiteID), NULLIF(p_DeviceID, 0), NULLIF(p_UserID, 0),
            v_VehicleTypeID, TRIM(p_Vehicle_No), p_Rate_ID,
            COALESCE(CAST(NULLIF(TRIM(p_Amount), '') AS DECIMAL(10,2)), v_Amount),
            COALESCE(p_InTime, NOW(3)), COALESCE(p_IsPrepaid, 0), NULLIF(p_PassID, 0), NOW(3));
    SET v_ID = LAST_INSERT_ID();
  END IF;
  SELECT v_ID AS Result;
END //

-- getPakingIDVehicle: the vehicle's latest transaction that is still open.
CREATE OR REPLACE PROCEDURE API_GetOpenParkingByVehicle(IN p_VehNo VARCHAR(20))
BEGIN
  SELECT ID
    FROM ParkingTransaction
   WHERE Vehicle_No = TRIM(p_VehNo) AND OutTime IS NULL
   ORDER BY ID DESC
   LIMIT 1;
END //

-- getPakingIDReceipt: the transaction of a receipt number (the latest, if two sites share it).
CREATE OR REPLACE PROCEDURE API_GetParkingByReceipt(IN p_ReceiptNumber VARCHAR(50))
BEGIN
  SELECT ID
    FROM ParkingTransaction
   WHERE ReceiptNumber = TRIM(p_ReceiptNumber)
   ORDER BY ID DESC
   LIMIT 1;
END //

-- getPakingIDVehicleNum / getRateID, and the in time for the out request.
CREATE OR REPLACE PROCEDURE API_GetParkingDetails(IN p_ParkingID INT)
BEGIN
  SELECT ID, ReceiptNumber, Vehicle_No, Rate_ID, VehicleType_ID,
         DATE_FORMAT(InTime, '%Y-%m-%d %H:%i:%s') AS InTime,
         DATE_FORMAT(OutTime, '%Y-%m-%d %H:%i:%s') AS OutTime
    FROM ParkingTransaction
   WHERE ID = p_ParkingID;
END //

-- getpassvehicleType: the vehicle type of the vehicle's latest transaction (at the site if given).
CREATE OR REPLACE PROCEDURE API_GetParkingVehicleType(
  IN p_SiteID INT,
  IN p_VehNo  VARCHAR(20)
)
BEGIN
  SELECT vt.Vehicles_Type
    FROM ParkingTransaction t
    JOIN VehicleType vt ON vt.ID = t.VehicleType_ID
   WHERE t.Vehicle_No = TRIM(p_VehNo)
     AND (COALESCE(p_SiteID, 0) = 0 OR t.Site_ID = p_SiteID)
   ORDER BY t.ID DESC
   LIMIT 1;
END //

-- saveVehicleOutDetails / saveVehicleOutQRDetails: closes the open transaction with the
-- out time and the amount worked out by the caller. Result = 1 closed, 0 not open.
CREATE OR REPLACE PROCEDURE API_SaveParkingOut(
  IN p_ParkingID INT,
  IN p_OutTime   DATETIME,
  IN p_Amount    DECIMAL(10,2)
)
BEGIN
  DECLARE v_Count INT;
  UPDATE ParkingTransaction
     SET OutTime = COALESCE(p_OutTime, NOW(3)), ParkingAmount = COALESCE(p_Amount, 0), UpdatedDate = NOW(3)
   WHERE ID = p_ParkingID AND OutTime IS NULL;
  SET v_Count = ROW_COUNT();
  SELECT v_Count AS Result;
END //

-- ----------------------------------------------------------------------------
-- Lists and reports of transactions
-- ----------------------------------------------------------------------------

-- getVehicleRequests: the site's transactions whose vehicle or receipt number contains
-- p_Search; p_Type 'in' = still inside, 'out' = gone, anything else = all.
CREATE OR REPLACE PROCEDURE API_GetVehicleRequests(
  IN p_SiteID INT,
  IN p_Type   VARCHAR(20),
  IN p_Search VARCHAR(50)
)
BEGIN
  SELECT t.ID, t.ReceiptNumber, t.Vehicle_No, vt.Vehicles_Type,
         DATE_FORMAT(t.InTime, '%Y-%m-%d %H:%i:%s') AS InTime,
         DATE_FORMAT(t.OutTime, '%Y-%m-%d %H:%i:%s') AS OutTime,
         t.ParkingAmount, t.IsPrepaid + 0 AS IsPrepaid
    FROM ParkingTransaction t
    LEFT JOIN VehicleType vt ON vt.ID = t.VehicleType_ID
   WHERE t.Site_ID = p_SiteID
     AND (LOWER(p_Type) <> 'in' OR t.OutTime IS NULL)
     AND (LOWER(p_Type) <> 'out' OR t.OutTime IS NOT NULL)
     AND (t.Vehicle_No LIKE CONCAT('%', TRIM(p_Search), '%') OR t.ReceiptNumber LIKE CONCAT('%', TRIM(p_Search), '%'))
   ORDER BY t.ID DESC;
END //

-- getReprintVehicleRequests: receipts whose receipt or vehicle number contains p_Search.
CREATE OR REPLACE PROCEDURE API_GetReprintRequests(IN p_Search VARCHAR(50))
BEGIN
  SELECT t.ID, t.ReceiptNumber, t.Vehicle_No, vt.Vehicles_Type,
         DATE_FORMAT(t.InTime, '%Y-%m-%d %H:%i:%s') AS InTime,
         DATE_FORMAT(t.OutTime, '%Y-%m-%d %H:%i:%s') AS OutTime,
         t.ParkingAmount, t.IsPrepaid + 0 AS IsPrepaid,
         s.Site_Name, s.Address, s.GSTNumber, d.DeviceName
    FROM ParkingTransaction t
    JOIN Site s              ON s.Site_ID = t.Site_ID
    LEFT JOIN VehicleType vt ON vt.ID = t.VehicleType_ID
    LEFT JOIN Device d       ON d.DeviceID = t.Device_ID
   WHERE t.ReceiptNumber LIKE CONCAT('%', TRIM(p_Search), '%')
      OR t.Vehicle_No LIKE CONCAT('%', TRIM(p_Search), '%')
   ORDER BY t.ID DESC;
END //

-- getDetailsRequestsByUserID: the operator's transactions, newest first.
CREATE OR REPLACE PROCEDURE API_GetRequestsByUserID(IN p_UserID INT)
BEGIN
  SELECT t.ReceiptNumber, t.Vehicle_No, vt.Vehicles_Type,
         DATE_FORMAT(t.InTime, '%Y-%m-%d %H:%i:%s') AS InTime,
         DATE_FORMAT(t.OutTime, '%Y-%m-%d %H:%i:%s') AS OutTime,
         t.ParkingAmount
    FROM ParkingTransaction t
    LEFT JOIN VehicleType vt ON vt.ID = t.VehicleType_ID
   WHERE t.User_ID = p_UserID
   ORDER BY t.ID DESC;
END //

-- getDetailsCountRequestsByUserID: per vehicle type, the operator's vehicles in, out and amount.
CREATE OR REPLACE PROCEDURE API_GetSaleCountByUserID(IN p_UserID INT)
BEGIN
  SELECT vt.Vehicles_Type, COUNT(*) AS InCount, SUM(t.OutTime IS NOT NULL) AS OutCount,
         SUM(t.ParkingAmount) AS TotalAmount
    FROM ParkingTransaction t
    LEFT JOIN VehicleType vt ON vt.ID = t.VehicleType_ID
   WHERE t.User_ID = p_UserID
   GROUP BY vt.Vehicles_Type
   ORDER BY vt.Vehicles_Type;
END //

-- getDetailsCountRequestsBySiteID: per vehicle type, the site's vehicles in, out and amount.
CREATE OR REPLACE PROCEDURE API_GetSaleCountBySiteID(IN p_SiteID INT)
BEGIN
  SELECT vt.Vehicles_Type, COUNT(*) AS InCount, SUM(t.OutTime IS NOT NULL) AS OutCount,
         SUM(t.ParkingAmount) AS TotalAmount
    FROM ParkingTransaction t
    LEFT JOIN VehicleType vt ON vt.ID = t.VehicleType_ID
   WHERE t.Site_ID = p_SiteID
   GROUP BY vt.Vehicles_Type
   ORDER BY vt.Vehicles_Type;
END //

-- ----------------------------------------------------------------------------
-- Penalties issued (PenaltyReceipt)
-- ----------------------------------------------------------------------------

-- savePenaltydetails: Result = new id; 0 when the same penalty (site, vehicle, type,
-- number of times) was already issued today.
CREATE OR REPLACE PROCEDURE API_SavePenalty(
  IN p_SiteID        INT,
  IN p_DeviceID      INT,
  IN p_UserID        INT,
  IN p_VehNo         VARCHAR(20),
  IN p_PenaltyType   VARCHAR(150),
  IN p_NoOfTime      INT,
  IN p_Charges       DECIMAL(10,2),
  IN p_PenaltyNumber VARCHAR(50)
)
BEGIN
  DECLARE v_ID INT DEFAULT 0;
  IF NOT EXISTS (SELECT 1 FROM PenaltyReceipt
                  WHERE Site_ID = p_SiteID AND Vehicle_No = TRIM(p_VehNo) AND Penalty_Type = TRIM(p_PenaltyType)
                    AND No_Of_Time = p_NoOfTime AND CreatedDate >= CURDATE()) THEN
    INSERT INTO PenaltyReceipt (PenaltyNumber, Site_ID, Device_ID, User_ID, Vehicle_No, Penalty_Type, No_Of_Time,
                                Penalty_Rate, IsPrint, Status, CreatedDate)
    VALUES (p_PenaltyNumber, p_SiteID, NULLIF(p_DeviceID, 0), NULLIF(p_UserID, 0), TRIM(p_VehNo), TRIM(p_PenaltyType),
            p_NoOfTime, COALESCE(p_Charges, 0), 1, 1, NOW(3));
    SET v_ID = LAST_INSERT_ID();
  END IF;
  SELECT v_ID AS Result;
END //

-- ----------------------------------------------------------------------------
-- Passes issued (PassReceipt)
-- ----------------------------------------------------------------------------

-- getpassHoldername / getpassTypename / getpassholdercompanyName / getholderdesignation /
-- getpassStartdate / getpassEnddate: the vehicle's latest pass (of the vehicle type, if given).
CREATE OR REPLACE PROCEDURE API_GetVehiclePass(
  IN p_VehNo   VARCHAR(20),
  IN p_VehType VARCHAR(100)
)
BEGIN
  SELECT HolderName AS PassHolderName, Pass_Type, HolderCompanyName AS CompanyName,
         HolderDesignation AS Designation,
         DATE_FORMAT(Start_Date, '%Y-%m-%d') AS StartDate,
         DATE_FORMAT(End_Date, '%Y-%m-%d') AS EndDate
    FROM PassReceipt
   WHERE Vehicle_No = TRIM(p_VehNo)
     AND (COALESCE(TRIM(p_VehType), '') = '' OR VehicleType = TRIM(p_VehType))
     AND Status = 1
   ORDER BY ID DESC
   LIMIT 1;
END //

-- getmaxPassID / ViewEXPIREDPASS / GetPASSStatus: the vehicle's latest pass at the site,
-- IsExpired = 1 once its end date has passed.
CREATE OR REPLACE PROCEDURE API_GetSitePass(
  IN p_SiteID INT,
  IN p_UserID INT,
  IN p_VehNo  VARCHAR(20)
)
BEGIN
  SELECT ID AS PassID, (DATE(End_Date) < CURDATE()) + 0 AS IsExpired
    FROM PassReceipt
   WHERE Site_ID = p_SiteID AND Vehicle_No = TRIM(p_VehNo) AND Status = 1
   ORDER BY ID DESC
   LIMIT 1;
END //

-- checkpassExistStatus: a row when the vehicle holds a pass that is still valid.
CREATE OR REPLACE PROCEDURE API_GetActivePass(IN p_VehNo VARCHAR(20))
BEGIN
  SELECT ID
    FROM PassReceipt
   WHERE Vehicle_No = TRIM(p_VehNo) AND Status = 1 AND DATE(End_Date) >= CURDATE();
END //

-- savePassdetails: a pass of the site's pass type for the vehicle type, valid for its
-- validity days from the start date. Result = new id; 0 when there is no such pass type.
CREATE OR REPLACE PROCEDURE API_SavePass(
  IN p_SiteID      INT,
  IN p_DeviceID    INT,
  IN p_UserID      INT,
  IN p_VehNo       VARCHAR(20),
  IN p_PassType    VARCHAR(150),
  IN p_VehicleType VARCHAR(100),
  IN p_StartDate   DATE,
  IN p_PassNumber  VARCHAR(50),
  IN p_HolderName  VARCHAR(150),
  IN p_CompanyName VARCHAR(150),
  IN p_HolderEmail VARCHAR(150),
  IN p_Designation VARCHAR(150),
  IN p_ContactNo   VARCHAR(20)
)
BEGIN
  DECLARE v_PassID INT;
  DECLARE v_Validity VARCHAR(50);
  DECLARE v_Days INT;
  DECLARE v_Amount DECIMAL(10,2);
  DECLARE v_ID INT DEFAULT 0;
  SELECT p.Pass_ID, p.Validity, p.ValidityDays, p.Amount INTO v_PassID, v_Validity, v_Days, v_Amount
    FROM PassType p
    JOIN VehicleType vt ON vt.ID = p.VehicleType_ID
   WHERE p.Site_ID = p_SiteID AND p.Pass_Type = TRIM(p_PassType)
     AND vt.Vehicles_Type = TRIM(p_VehicleType) AND p.Status = 1;
  IF v_PassID IS NOT NULL THEN
    INSERT INTO PassReceipt (PassNumber, Pass_ID, Site_ID, Device_ID, User_ID, Vehicle_No, VehicleType, Pass_Type,
                             Validity, ValidityDays, Amount, Start_Date, End_Date, HolderName, HolderCompanyName,
                             HolderDesignation, HolderEmail, HolderContact, IsPrint, Status, CreatedDate)
    VALUES (p_PassNumber, v_PassID, p_SiteID, NULLIF(p_DeviceID, 0), NULLIF(p_UserID, 0), TRIM(p_VehNo),
            TRIM(p_VehicleType), TRIM(p_PassType), v_Validity, v_Days, v_Amount, p_StartDate,
            DATE_ADD(p_StartDate, INTERVAL GREATEST(v_Days, 1) - 1 DAY), p_HolderName, p_CompanyName,
            p_Designation, p_HolderEmail, p_ContactNo, 1, 1, NOW(3));
    SET v_ID = LAST_INSERT_ID();
  END IF;
  SELECT v_ID AS Result;
END //

DELIMITER ;
