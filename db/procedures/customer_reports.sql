-- =============================================================================
-- Customer entry, vehicle report and activity logs (Customer, VehicleReport and
-- Logs controllers; Models/VehicleRateDetails.cs, Models/ReportModel.cs).
-- The other report pages call only the shared site and vehicle-type lists.
-- Conventions: see the header of db/schema.sql. Re-runnable.
-- =============================================================================
SET NAMES utf8mb4;
SET SESSION sql_mode = 'STRICT_TRANS_TABLES,ERROR_FOR_DIVISION_BY_ZERO,NO_ENGINE_SUBSTITUTION';
USE ParkingSystem;

DELIMITER //

-- -----------------------------------------------------------------------------
-- Customer entry
-- -----------------------------------------------------------------------------

-- VehicleRateDetails.RateByVehicleType (FILL): the active rate of the vehicle type
-- at the site, with the suggested "in-out" time range now to one hour later.
CREATE OR REPLACE PROCEDURE SP_GetRateByVehicleType(
  IN p_SiteName    VARCHAR(150),
  IN p_VehicleType VARCHAR(100)
)
BEGIN
  SELECT r.Rate_ID, r.R_Amount,
         CONCAT(DATE_FORMAT(NOW(), '%H:%i'), '-', DATE_FORMAT(NOW() + INTERVAL 1 HOUR, '%H:%i')) AS InTime
    FROM Rate r
    JOIN Site s ON s.Site_ID = r.Site_ID
    JOIN VehicleType v ON v.ID = r.VehicleType_ID
   WHERE s.Site_Name = TRIM(p_SiteName) AND v.Vehicles_Type = TRIM(p_VehicleType) AND r.Status = 1;
END //

-- AddCustomer POST (RDR): stores the customer and the vehicle's parking
-- transaction for today's in/out times ("HH:mm" halves; an out time before the in
-- time is the next day). 0 when the vehicle is still parked at the site at that
-- in time.
CREATE OR REPLACE PROCEDURE SP_SaveCustomerDetails(
  IN p_Full_Name     VARCHAR(150),
  IN p_Email_ID      VARCHAR(150),
  IN p_Mobile_No     VARCHAR(20),
  IN p_Cust_Type     VARCHAR(50),
  IN p_VehicleType   VARCHAR(100),
  IN p_Gender        VARCHAR(20),
  IN p_Address       VARCHAR(500),
  IN p_VehicleNumber VARCHAR(20),
  IN p_Amount        VARCHAR(20),
  IN p_Rate_ID       VARCHAR(20),
  IN p_Intime        VARCHAR(50),
  IN p_OutTime       VARCHAR(50),
  IN p_IsPrepaid     BOOLEAN,
  IN p_Deviceid      INT,
  IN p_Userid        INT,
  IN p_Siteid        INT,
  IN p_CreatedBy     VARCHAR(150),
  IN p_SSitename     VARCHAR(150),
  IN p_Designation   VARCHAR(20)
)
BEGIN
  DECLARE v_ID INT;
  DECLARE v_TypeID INT DEFAULT (SELECT ID FROM VehicleType WHERE Vehicles_Type = TRIM(p_VehicleType) LIMIT 1);
  DECLARE v_Amount DECIMAL(10,2) DEFAULT COALESCE(CAST(NULLIF(TRIM(p_Amount), '') AS DECIMAL(10,2)), 0);
  DECLARE v_RateID INT DEFAULT CAST(NULLIF(TRIM(p_Rate_ID), '') AS SIGNED);
  DECLARE v_In DATETIME(3) DEFAULT TIMESTAMP(CURDATE(), TRIM(p_Intime));
  DECLARE v_Out DATETIME(3) DEFAULT TIMESTAMP(CURDATE(), TRIM(p_OutTime));
  IF v_Out < v_In THEN
    SET v_Out = v_Out + INTERVAL 1 DAY;
  END IF;
  IF EXISTS (SELECT 1 FROM ParkingTransaction
              WHERE Site_ID = p_Siteid AND Vehicle_No = TRIM(p_VehicleNumber)
                AND (OutTime IS NULL OR OutTime > v_In)) THEN
    SELECT 0 AS Result;
  ELSE
    START TRANSACTION;
    INSERT INTO CustomerEntry (Full_Name, Email_ID, Mobile_No, Cust_Type, Gender, Address, VehicleNumber, VehicleType,
                               Amount, Rate_ID, Intime, OutTime, IsPrepaid, Deviceid, Userid, Siteid, CreatedBy)
    VALUES (p_Full_Name, p_Email_ID, p_Mobile_No, p_Cust_Type, p_Gender, p_Address, TRIM(p_VehicleNumber), TRIM(p_VehicleType),
            v_Amount, v_RateID, TRIM(p_Intime), TRIM(p_OutTime), COALESCE(p_IsPrepaid, 0), p_Deviceid, p_Userid, p_Siteid, p_CreatedBy);
    SET v_ID = LAST_INSERT_ID();
    INSERT INTO ParkingTransaction (Site_ID, Device_ID, User_ID, VehicleType_ID, Vehicle_No, Rate_ID, Rate_Amount,
                                    InTime, OutTime, ParkingAmount, IsPrepaid)
    VALUES (p_Siteid, p_Deviceid, p_Userid, v_TypeID, TRIM(p_VehicleNumber), v_RateID, v_Amount,
            v_In, v_Out, v_Amount, COALESCE(p_IsPrepaid, 0));
    INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
    VALUES ('Insert', p_CreatedBy, p_SSitename, p_Designation, NOW(3), v_ID,
            CONCAT('Customer ', COALESCE(p_Full_Name, ''), ' (', TRIM(p_VehicleNumber), ')'));
    COMMIT;
    SELECT v_ID AS Result;
  END IF;
END //

-- -----------------------------------------------------------------------------
-- Vehicle report. Filters: NULL, '' or 'All Site' (site) mean no filter; the
-- vehicle number matches a part; the date ("yyyy-MM-dd") is the day of InTime.
-- -----------------------------------------------------------------------------

CREATE OR REPLACE PROCEDURE SP_GetVehicleReports(
  IN p_SearchBySiteName  VARCHAR(150),
  IN p_SearchVehicleType VARCHAR(100),
  IN p_VehicleNumber     VARCHAR(20),
  IN p_SearchByDate      VARCHAR(30)
)
BEGIN
  SELECT t.Site_ID, s.Site_Name, t.Vehicle_No, v.Vehicles_Type, s.SiteType AS SiteTypename,
         DATE_FORMAT(t.InTime, '%Y-%m-%d %H:%i') AS InTime, DATE_FORMAT(t.OutTime, '%Y-%m-%d %H:%i') AS OutTime,
         t.ParkingAmount
    FROM ParkingTransaction t
    JOIN Site s ON s.Site_ID = t.Site_ID
    LEFT JOIN VehicleType v ON v.ID = t.VehicleType_ID
   WHERE (COALESCE(TRIM(p_SearchBySiteName), '') IN ('', 'All Site') OR s.Site_Name = TRIM(p_SearchBySiteName))
     AND (COALESCE(TRIM(p_SearchVehicleType), '') = '' OR v.Vehicles_Type = TRIM(p_SearchVehicleType))
     AND (COALESCE(TRIM(p_VehicleNumber), '') = '' OR t.Vehicle_No LIKE CONCAT('%', TRIM(p_VehicleNumber), '%'))
     AND (COALESCE(TRIM(p_SearchByDate), '') = '' OR DATE(t.InTime) = DATE(TRIM(p_SearchByDate)))
   ORDER BY t.InTime DESC, t.ID DESC;
END //

CREATE OR REPLACE PROCEDURE SP_GetVehicleReportsAll()
BEGIN
  CALL SP_GetVehicleReports(NULL, NULL, NULL, NULL);
END //

CREATE OR REPLACE PROCEDURE SP_GetTotalAmountVehicleReport(
  IN p_SearchBySiteName  VARCHAR(150),
  IN p_SearchVehicleType VARCHAR(100),
  IN p_VehicleNumber     VARCHAR(20),
  IN p_SearchByDate      VARCHAR(30)
)
BEGIN
  SELECT SUM(t.ParkingAmount) AS ParkAmount
    FROM ParkingTransaction t
    JOIN Site s ON s.Site_ID = t.Site_ID
    LEFT JOIN VehicleType v ON v.ID = t.VehicleType_ID
   WHERE (COALESCE(TRIM(p_SearchBySiteName), '') IN ('', 'All Site') OR s.Site_Name = TRIM(p_SearchBySiteName))
     AND (COALESCE(TRIM(p_SearchVehicleType), '') = '' OR v.Vehicles_Type = TRIM(p_SearchVehicleType))
     AND (COALESCE(TRIM(p_VehicleNumber), '') = '' OR t.Vehicle_No LIKE CONCAT('%', TRIM(p_VehicleNumber), '%'))
     AND (COALESCE(TRIM(p_SearchByDate), '') = '' OR DATE(t.InTime) = DATE(TRIM(p_SearchByDate)));
END //

-- -----------------------------------------------------------------------------
-- Activity logs, newest first
-- -----------------------------------------------------------------------------

CREATE OR REPLACE PROCEDURE SP_ViewActivity()
BEGIN
  SELECT ID, ActivityType, UserName, SiteName, DATE_FORMAT(ActivityDate, '%Y-%m-%d %H:%i:%s') AS ActivityDate,
         ActivityID, ActivityForName, UserType
    FROM ActivityLog
   ORDER BY ID DESC;
END //

-- Supervisor and Manager: their own writes and every write made from their site.
CREATE OR REPLACE PROCEDURE SP_ViewActivityByManger(
  IN p_Username VARCHAR(150),
  IN p_Sitename VARCHAR(150)
)
BEGIN
  SELECT ID, ActivityType, UserName, SiteName, DATE_FORMAT(ActivityDate, '%Y-%m-%d %H:%i:%s') AS ActivityDate,
         ActivityID, ActivityForName, UserType
    FROM ActivityLog
   WHERE UserName = p_Username OR SiteName = p_Sitename
   ORDER BY ID DESC;
END //

DELIMITER ;
