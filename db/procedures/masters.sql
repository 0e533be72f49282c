-- =============================================================================
-- Masters: vehicle types, rates (flat and pro-rate), taxes, penalties, pass types
-- and receipt-number prefixes (VehicleType, Rate, Tax, Penlaty, SettingPass,
-- PersonalPass, ReceiptNo controllers; Models/Rate.cs, Models/ReceiptNumber.cs),
-- plus the shared vehicle-type lists SP_GetvehiclesTypesName and sp_GetVehiclesTypes.
-- Conventions: see the header of db/schema.sql. Sites and vehicle types arrive by
-- name on writes and are looked up here; an unknown name raises an error. Deletes
-- remove the row. Re-runnable.
-- =============================================================================
SET NAMES utf8mb4;
SET SESSION sql_mode = 'STRICT_TRANS_TABLES,ERROR_FOR_DIVISION_BY_ZERO,NO_ENGINE_SUBSTITUTION';
USE ParkingSystem;

DELIMITER //

-- -----------------------------------------------------------------------------
-- Shared helpers
-- -----------------------------------------------------------------------------

-- Site id by name; raises an error for an unknown site.
CREATE OR REPLACE FUNCTION FN_MasterSiteID(p_SiteName VARCHAR(150)) RETURNS INT
READS SQL DATA
BEGIN
  DECLARE v_id INT DEFAULT (SELECT Site_ID FROM Site WHERE Site_Name = TRIM(p_SiteName) LIMIT 1);
  IF v_id IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Unknown site';
  END IF;
  RETURN v_id;
END //

-- Vehicle-type id by name; raises an error for an unknown vehicle type.
CREATE OR REPLACE FUNCTION FN_MasterVehicleTypeID(p_Vehicle_Type VARCHAR(100)) RETURNS INT
READS SQL DATA
BEGIN
  DECLARE v_id INT DEFAULT (SELECT ID FROM VehicleType WHERE Vehicles_Type = TRIM(p_Vehicle_Type) LIMIT 1);
  IF v_id IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Unknown vehicle type';
  END IF;
  RETURN v_id;
END //

-- A night-charge time as stored (1900-01-01 plus the time of day). Accepts what the
-- rate forms send: "10:00 PM", "10:00:00 PM", "22:00", or a datetime (the edit form's
-- round trip). NULL or empty gives NULL.
CREATE OR REPLACE FUNCTION FN_RateNightTime(p_Time VARCHAR(50)) RETURNS DATETIME(3)
DETERMINISTIC
BEGIN
  DECLARE v VARCHAR(50) DEFAULT UPPER(TRIM(p_Time));
  IF v IS NULL OR v = '' THEN
    RETURN NULL;
  ELSEIF v LIKE '%M' THEN
    SET v = REPLACE(v, ' ', '');
    RETURN TIMESTAMP('1900-01-01', STR_TO_DATE(v, IF(v LIKE '%:%:%', '%h:%i:%s%p', '%h:%i%p')));
  ELSEIF v LIKE '%-%' OR v LIKE '%/%' THEN
    RETURN TIMESTAMP('1900-01-01', TIME(CAST(v AS DATETIME(3))));
  END IF;
  RETURN TIMESTAMP('1900-01-01', CAST(v AS TIME));
END //

-- -----------------------------------------------------------------------------
-- Vehicle types (global)
-- -----------------------------------------------------------------------------

-- RDR: new ID, or 0 when the name exists.
CREATE OR REPLACE PROCEDURE SP_SaveVehicleTypes(
  IN p_Vehicle_Type VARCHAR(100),
  IN p_Description  VARCHAR(500),
  IN p_CreatedBy    VARCHAR(150),
  IN p_SSitename    VARCHAR(150),
  IN p_Designation  VARCHAR(20)
)
BEGIN
  DECLARE v_id INT DEFAULT 0;
  IF NOT EXISTS (SELECT 1 FROM VehicleType WHERE Vehicles_Type = TRIM(p_Vehicle_Type)) THEN
    INSERT INTO VehicleType (Vehicles_Type, Description, Status, CreatedBy, CreatedDate)
    VALUES (TRIM(p_Vehicle_Type), p_Description, 1, p_CreatedBy, NOW(3));
    SET v_id = LAST_INSERT_ID();
    INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
    VALUES ('Insert', p_CreatedBy, p_SSitename, p_Designation, NOW(3), v_id, CONCAT('Vehicle Type ', TRIM(p_Vehicle_Type)));
  END IF;
  SELECT v_id AS Result;
END //

CREATE OR REPLACE PROCEDURE SP_UpdateVehicleType(
  IN p_VehicleType_ID INT,
  IN p_Vehicle_Type   VARCHAR(100),
  IN p_Description    VARCHAR(500),
  IN p_updateby       VARCHAR(150),
  IN p_SSitename      VARCHAR(150),
  IN p_Designation    VARCHAR(20)
)
BEGIN
  UPDATE VehicleType
     SET Vehicles_Type = TRIM(p_Vehicle_Type), Description = p_Description,
         UpdatedBy = p_updateby, UpdatedDate = NOW(3)
   WHERE ID = p_VehicleType_ID;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Update', p_updateby, p_SSitename, p_Designation, NOW(3), p_VehicleType_ID, CONCAT('Vehicle Type ', TRIM(p_Vehicle_Type)));
END //

CREATE OR REPLACE PROCEDURE SP_DeleteVehicleType(
  IN p_VehicleType_ID INT,
  IN p_updateby       VARCHAR(150),
  IN p_SSitename      VARCHAR(150),
  IN p_Designation    VARCHAR(20)
)
BEGIN
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  SELECT 'Delete', p_updateby, p_SSitename, p_Designation, NOW(3), ID, CONCAT('Vehicle Type ', Vehicles_Type)
    FROM VehicleType WHERE ID = p_VehicleType_ID;
  DELETE FROM VehicleType WHERE ID = p_VehicleType_ID;
END //

-- Every vehicle type, active or not.
CREATE OR REPLACE PROCEDURE SP_ViewVehiclesTypes()
BEGIN
  SELECT ID, Vehicles_Type, Description, Status FROM VehicleType ORDER BY Vehicles_Type;
END //

CREATE OR REPLACE PROCEDURE SP_GetVehiclesTypesByID(IN p_ID INT)
BEGIN
  SELECT ID, Vehicles_Type, Description, Status FROM VehicleType WHERE ID = p_ID;
END //

-- Drop-downs everywhere: the active vehicle types.
CREATE OR REPLACE PROCEDURE SP_GetvehiclesTypesName()
BEGIN
  SELECT ID, Vehicles_Type FROM VehicleType WHERE Status = 1 ORDER BY Vehicles_Type;
END //

-- Vehicle report: the active vehicle types with a rate at the named site; every
-- active vehicle type when no site is given.
CREATE OR REPLACE PROCEDURE sp_GetVehiclesTypes(IN p_SiteName VARCHAR(150))
BEGIN
  SELECT v.ID AS Veh_Type_Id, v.Vehicles_Type AS Vehicle_Type
    FROM VehicleType v
   WHERE v.Status = 1
     AND (NULLIF(TRIM(p_SiteName), '') IS NULL
          OR EXISTS (SELECT 1 FROM Rate r JOIN Site s ON s.Site_ID = r.Site_ID
                      WHERE r.VehicleType_ID = v.ID AND s.Site_Name = TRIM(p_SiteName)))
   ORDER BY v.Vehicles_Type;
END //

-- -----------------------------------------------------------------------------
-- Rates (one per site and vehicle type; SiteTypename 'FlatRate' or 'ProRate')
-- -----------------------------------------------------------------------------

-- RDR: new Rate_ID, or 0 when the site already has a rate for the vehicle type.
CREATE OR REPLACE PROCEDURE SP_SaveRateDetails(
  IN p_SiteName     VARCHAR(150),
  IN p_Amount       VARCHAR(50),
  IN p_Vehicle_Type VARCHAR(100),
  IN p_Free_Minutes VARCHAR(50),
  IN p_CreatedBy    VARCHAR(150),
  IN p_SSitename    VARCHAR(150),
  IN p_Designation  VARCHAR(20)
)
BEGIN
  DECLARE v_site INT DEFAULT FN_MasterSiteID(p_SiteName);
  DECLARE v_type INT DEFAULT FN_MasterVehicleTypeID(p_Vehicle_Type);
  DECLARE v_id INT DEFAULT 0;
  IF NOT EXISTS (SELECT 1 FROM Rate WHERE Site_ID = v_site AND VehicleType_ID = v_type) THEN
    INSERT INTO Rate (Site_ID, VehicleType_ID, SiteTypename, R_Amount, Free_Minutes, Status, CreatedBy, CreatedDate)
    VALUES (v_site, v_type, 'FlatRate', p_Amount, p_Free_Minutes, 1, p_CreatedBy, NOW(3));
    SET v_id = LAST_INSERT_ID();
    INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
    VALUES ('Insert', p_CreatedBy, p_SSitename, p_Designation, NOW(3), v_id,
            CONCAT('Flat Rate ', TRIM(p_SiteName), ' / ', TRIM(p_Vehicle_Type)));
  END IF;
  SELECT v_id AS Result;
END //

-- RDR: as SP_SaveRateDetails, for pro-rate sites, with the night charge and its times.
CREATE OR REPLACE PROCEDURE SP_SaveRateDetailsProRate(
  IN p_SiteName                VARCHAR(150),
  IN p_Amount                  VARCHAR(50),
  IN p_Vehicle_Type            VARCHAR(100),
  IN p_Free_Minutes            VARCHAR(50),
  IN p_Extra_Hour_Charge       VARCHAR(50),
  IN p_Night_Charge            VARCHAR(50),
  IN p_Night_Charge_Start_Time VARCHAR(50),
  IN p_Night_Charge_End_Time   VARCHAR(50),
  IN p_CreatedByID             INT,
  IN p_CreatedBy               VARCHAR(150),
  IN p_SSitename               VARCHAR(150),
  IN p_Designation             VARCHAR(20)
)
BEGIN
  DECLARE v_site INT DEFAULT FN_MasterSiteID(p_SiteName);
  DECLARE v_type INT DEFAULT FN_MasterVehicleTypeID(p_Vehicle_Type);
  DECLARE v_id INT DEFAULT 0;
  IF NOT EXISTS (SELECT 1 FROM Rate WHERE Site_ID = v_site AND VehicleType_ID = v_type) THEN
    INSERT INTO Rate (Site_ID, VehicleType_ID, SiteTypename, R_Amount, Free_Minutes, Extra_Hour_Charge, Night_Charge,
                      Night_Charge_Start_Time, Night_Charge_End_Time, Status, CreatedByID, CreatedBy, CreatedDate)
    VALUES (v_site, v_type, 'ProRate', p_Amount, p_Free_Minutes, NULLIF(TRIM(p_Extra_Hour_Charge), ''), NULLIF(TRIM(p_Night_Charge), ''),
            FN_RateNightTime(p_Night_Charge_Start_Time), FN_RateNightTime(p_Night_Charge_End_Time), 1, p_CreatedByID, p_CreatedBy, NOW(3));
    SET v_id = LAST_INSERT_ID();
    INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
    VALUES ('Insert', p_CreatedBy, p_SSitename, p_Designation, NOW(3), v_id,
            CONCAT('Pro Rate ', TRIM(p_SiteName), ' / ', TRIM(p_Vehicle_Type)));
  END IF;
  SELECT v_id AS Result;
END //

-- Flat-rate update; a NULL status keeps the current one.
CREATE OR REPLACE PROCEDURE SP_UpdateRateDetails(
  IN p_Rate_ID      INT,
  IN p_SiteName     VARCHAR(150),
  IN p_Vehicle_Type VARCHAR(100),
  IN p_Amount       VARCHAR(50),
  IN p_Free_Minutes VARCHAR(50),
  IN p_status       VARCHAR(10),
  IN p_updateby     VARCHAR(150),
  IN p_SSitename    VARCHAR(150),
  IN p_Designation  VARCHAR(20)
)
BEGIN
  UPDATE Rate
     SET Site_ID = FN_MasterSiteID(p_SiteName), VehicleType_ID = FN_MasterVehicleTypeID(p_Vehicle_Type),
         SiteTypename = 'FlatRate', R_Amount = p_Amount, Free_Minutes = p_Free_Minutes,
         Extra_Hour_Charge = NULL, Night_Charge = NULL, Night_Charge_Start_Time = NULL, Night_Charge_End_Time = NULL,
         Status = COALESCE(UPPER(TRIM(p_status)) IN ('TRUE', '1'), Status),
         UpdatedBy = p_updateby, UpdatedDate = NOW(3)
   WHERE Rate_ID = p_Rate_ID;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Update', p_updateby, p_SSitename, p_Designation, NOW(3), p_Rate_ID,
          CONCAT('Flat Rate ', TRIM(p_SiteName), ' / ', TRIM(p_Vehicle_Type)));
END //

-- Pro-rate update; NULL night-charge times (not sent) and a NULL status keep the
-- current values.
CREATE OR REPLACE PROCEDURE SP_UpdateRateDetailsPro(
  IN p_Rate_ID                 INT,
  IN p_SiteName                VARCHAR(150),
  IN p_Vehicle_Type            VARCHAR(100),
  IN p_Amount                  VARCHAR(50),
  IN p_Free_Minutes            VARCHAR(50),
  IN p_Extra_Hour_Charge       VARCHAR(50),
  IN p_Night_Charge            VARCHAR(50),
  IN p_Night_Charge_Start_Time VARCHAR(50),
  IN p_Night_Charge_End_Time   VARCHAR(50),
  IN p_updateByID              INT,
  IN p_status                  VARCHAR(10),
  IN p_updateby                VARCHAR(150),
  IN p_SSitename               VARCHAR(150),
  IN p_Designation             VARCHAR(20)
)
BEGIN
  UPDATE Rate
     SET Site_ID = FN_MasterSiteID(p_SiteName), VehicleType_ID = FN_MasterVehicleTypeID(p_Vehicle_Type),
         SiteTypename = 'ProRate', R_Amount = p_Amount, Free_Minutes = p_Free_Minutes,
         Extra_Hour_Charge = NULLIF(TRIM(p_Extra_Hour_Charge), ''), Night_Charge = NULLIF(TRIM(p_Night_Charge), ''),
         Night_Charge_Start_Time = COALESCE(FN_RateNightTime(p_Night_Charge_Start_Time), Night_Charge_Start_Time),
         Night_Charge_End_Time = COALESCE(FN_RateNightTime(p_Night_Charge_End_Time), Night_Charge_End_Time),
         Status = COALESCE(UPPER(TRIM(p_status)) IN ('TRUE', '1'), Status),
         UpdatedByID = p_updateByID, UpdatedBy = p_updateby, UpdatedDate = NOW(3)
   WHERE Rate_ID = p_Rate_ID;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Update', p_updateby, p_SSitename, p_Designation, NOW(3), p_Rate_ID,
          CONCAT('Pro Rate ', TRIM(p_SiteName), ' / ', TRIM(p_Vehicle_Type)));
END //

CREATE OR REPLACE PROCEDURE SP_DeleteRateDetails(
  IN p_Rate_ID     INT,
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  SELECT 'Delete', p_updateby, p_SSitename, p_Designation, NOW(3), Rate_ID, CONCAT('Rate ', Rate_ID)
    FROM Rate WHERE Rate_ID = p_Rate_ID;
  DELETE FROM Rate WHERE Rate_ID = p_Rate_ID;
END //

-- Lists: the night-charge times as "10:00 PM" text.
CREATE OR REPLACE PROCEDURE SP_ViewRateDetails()
BEGIN
  SELECT r.Rate_ID, s.Site_Name AS SiteName, v.Vehicles_Type AS Vehicle_Type, r.R_Amount, r.SiteTypename,
         r.Extra_Hour_Charge, r.Night_Charge, r.Free_Minutes,
         DATE_FORMAT(r.Night_Charge_Start_Time, '%h:%i %p') AS Night_Charge_Start_Time,
         DATE_FORMAT(r.Night_Charge_End_Time, '%h:%i %p') AS Night_Charge_End_Time, r.Status
    FROM Rate r
    LEFT JOIN Site s ON s.Site_ID = r.Site_ID
    LEFT JOIN VehicleType v ON v.ID = r.VehicleType_ID
   ORDER BY s.Site_Name, v.Vehicles_Type;
END //

CREATE OR REPLACE PROCEDURE SP_ViewRateDetailsManager(IN p_SiteID INT)
BEGIN
  SELECT r.Rate_ID, s.Site_Name AS SiteName, v.Vehicles_Type AS Vehicle_Type, r.R_Amount, r.SiteTypename,
         r.Extra_Hour_Charge, r.Night_Charge, r.Free_Minutes,
         DATE_FORMAT(r.Night_Charge_Start_Time, '%h:%i %p') AS Night_Charge_Start_Time,
         DATE_FORMAT(r.Night_Charge_End_Time, '%h:%i %p') AS Night_Charge_End_Time, r.Status
    FROM Rate r
    LEFT JOIN Site s ON s.Site_ID = r.Site_ID
    LEFT JOIN VehicleType v ON v.ID = r.VehicleType_ID
   WHERE r.Site_ID = p_SiteID
   ORDER BY v.Vehicles_Type;
END //

CREATE OR REPLACE PROCEDURE SP_GetRateDetailsSiteType(IN p_Rate_ID INT)
BEGIN
  SELECT SiteTypename FROM Rate WHERE Rate_ID = p_Rate_ID;
END //

CREATE OR REPLACE PROCEDURE SP_GetRateDetailsByID(IN p_Rate_ID INT)
BEGIN
  SELECT r.Rate_ID, s.Site_Name AS SiteName, v.Vehicles_Type AS Vehicle_Type, r.R_Amount, r.Free_Minutes,
         r.SiteTypename, r.Status
    FROM Rate r
    LEFT JOIN Site s ON s.Site_ID = r.Site_ID
    LEFT JOIN VehicleType v ON v.ID = r.VehicleType_ID
   WHERE r.Rate_ID = p_Rate_ID;
END //

-- The times come back as datetimes: the edit form posts them back unchanged, and
-- RateController sends them to SP_UpdateRateDetailsPro as datetimes.
CREATE OR REPLACE PROCEDURE SP_GetRateDetailsByIDProRate(IN p_Rate_ID INT, IN p_SiteType VARCHAR(20))
BEGIN
  SELECT r.Rate_ID, s.Site_Name AS SiteName, v.Vehicles_Type AS Vehicle_Type, r.R_Amount, r.Free_Minutes,
         r.SiteTypename, r.Extra_Hour_Charge, r.Night_Charge, r.Night_Charge_Start_Time, r.Night_Charge_End_Time, r.Status
    FROM Rate r
    LEFT JOIN Site s ON s.Site_ID = r.Site_ID
    LEFT JOIN VehicleType v ON v.ID = r.VehicleType_ID
   WHERE r.Rate_ID = p_Rate_ID;
END //

-- The add-rate page's lookup: the named site's type.
CREATE OR REPLACE PROCEDURE SP_GetSiteTypeDetailsByName(IN p_SiteName VARCHAR(150))
BEGIN
  SELECT SiteType FROM Site WHERE Site_Name = TRIM(p_SiteName) LIMIT 1;
END //

-- -----------------------------------------------------------------------------
-- Taxes (global)
-- -----------------------------------------------------------------------------

-- RDR: new Tax_ID, or 0 when the name exists.
CREATE OR REPLACE PROCEDURE SP_SaveTaxDetails(
  IN p_TaxName     VARCHAR(150),
  IN p_Amount      VARCHAR(50),
  IN p_Description VARCHAR(500),
  IN p_CreatedBy   VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  DECLARE v_id INT DEFAULT 0;
  IF NOT EXISTS (SELECT 1 FROM Tax WHERE Tax_Name = TRIM(p_TaxName)) THEN
    INSERT INTO Tax (Tax_Name, Amount, Description, Status, CreatedBy, CreatedDate)
    VALUES (TRIM(p_TaxName), p_Amount, p_Description, 1, p_CreatedBy, NOW(3));
    SET v_id = LAST_INSERT_ID();
    INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
    VALUES ('Insert', p_CreatedBy, p_SSitename, p_Designation, NOW(3), v_id, CONCAT('Tax ', TRIM(p_TaxName)));
  END IF;
  SELECT v_id AS Result;
END //

CREATE OR REPLACE PROCEDURE SP_UpdateTaxDetails(
  IN p_Tax_ID      INT,
  IN p_TaxName     VARCHAR(150),
  IN p_Amount      VARCHAR(50),
  IN p_Description VARCHAR(500),
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  UPDATE Tax
     SET Tax_Name = TRIM(p_TaxName), Amount = p_Amount, Description = p_Description,
         UpdatedBy = p_updateby, UpdatedDate = NOW(3)
   WHERE Tax_ID = p_Tax_ID;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Update', p_updateby, p_SSitename, p_Designation, NOW(3), p_Tax_ID, CONCAT('Tax ', TRIM(p_TaxName)));
END //

CREATE OR REPLACE PROCEDURE SP_DeleteTaxDetails(
  IN p_Tax_ID      INT,
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  SELECT 'Delete', p_updateby, p_SSitename, p_Designation, NOW(3), Tax_ID, CONCAT('Tax ', Tax_Name)
    FROM Tax WHERE Tax_ID = p_Tax_ID;
  DELETE FROM Tax WHERE Tax_ID = p_Tax_ID;
END //

CREATE OR REPLACE PROCEDURE SP_ViewTaxDetails()
BEGIN
  SELECT Tax_ID, Tax_Name, Amount, Description, Status FROM Tax ORDER BY Tax_Name;
END //

CREATE OR REPLACE PROCEDURE SP_GetTaxDetailsByID(IN p_Tax_ID INT)
BEGIN
  SELECT Tax_ID, Tax_Name, Amount, Description, Status FROM Tax WHERE Tax_ID = p_Tax_ID;
END //

-- -----------------------------------------------------------------------------
-- Penalties (per site)
-- -----------------------------------------------------------------------------

-- RDR: new Penalty_ID, or 0 when the site already has a penalty of that name.
CREATE OR REPLACE PROCEDURE SP_SavePenaltyDetails(
  IN p_Penalty_Type VARCHAR(150),
  IN p_SiteName     VARCHAR(150),
  IN p_Charges      VARCHAR(50),
  IN p_Reason       VARCHAR(500),
  IN p_Description  VARCHAR(500),
  IN p_CreatedBy    VARCHAR(150),
  IN p_SSitename    VARCHAR(150),
  IN p_Designation  VARCHAR(20)
)
BEGIN
  DECLARE v_site INT DEFAULT FN_MasterSiteID(p_SiteName);
  DECLARE v_id INT DEFAULT 0;
  IF NOT EXISTS (SELECT 1 FROM Penalty WHERE Site_ID = v_site AND Penalty_Type = TRIM(p_Penalty_Type)) THEN
    INSERT INTO Penalty (Penalty_Type, Site_ID, Charges, Reason, Description, Status, CreatedBy, CreatedDate)
    VALUES (TRIM(p_Penalty_Type), v_site, p_Charges, p_Reason, p_Description, 1, p_CreatedBy, NOW(3));
    SET v_id = LAST_INSERT_ID();
    INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
    VALUES ('Insert', p_CreatedBy, p_SSitename, p_Designation, NOW(3), v_id,
            CONCAT('Penalty ', TRIM(p_Penalty_Type), ' / ', TRIM(p_SiteName)));
  END IF;
  SELECT v_id AS Result;
END //

CREATE OR REPLACE PROCEDURE SP_UpdatePenaltyDetails(
  IN p_Penalty_ID   INT,
  IN p_Penalty_Type VARCHAR(150),
  IN p_SiteName     VARCHAR(150),
  IN p_Charges      VARCHAR(50),
  IN p_Description  VARCHAR(500),
  IN p_Reason       VARCHAR(500),
  IN p_updateby     VARCHAR(150),
  IN p_SSitename    VARCHAR(150),
  IN p_Designation  VARCHAR(20)
)
BEGIN
  UPDATE Penalty
     SET Penalty_Type = TRIM(p_Penalty_Type), Site_ID = FN_MasterSiteID(p_SiteName), Charges = p_Charges,
         Description = p_Description, Reason = p_Reason, UpdatedBy = p_updateby, UpdatedDate = NOW(3)
   WHERE Penalty_ID = p_Penalty_ID;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Update', p_updateby, p_SSitename, p_Designation, NOW(3), p_Penalty_ID,
          CONCAT('Penalty ', TRIM(p_Penalty_Type), ' / ', TRIM(p_SiteName)));
END //

CREATE OR REPLACE PROCEDURE SP_DeletePenaltyDetails(
  IN p_Penalty_ID  INT,
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  SELECT 'Delete', p_updateby, p_SSitename, p_Designation, NOW(3), Penalty_ID, CONCAT('Penalty ', Penalty_Type)
    FROM Penalty WHERE Penalty_ID = p_Penalty_ID;
  DELETE FROM Penalty WHERE Penalty_ID = p_Penalty_ID;
END //

CREATE OR REPLACE PROCEDURE SP_ViewPenaltyDetails()
BEGIN
  SELECT p.Penalty_ID, p.Penalty_Type, s.Site_Name AS SiteName, p.Charges, p.Reason, p.Description, p.Status
    FROM Penalty p
    LEFT JOIN Site s ON s.Site_ID = p.Site_ID
   ORDER BY s.Site_Name, p.Penalty_Type;
END //

CREATE OR REPLACE PROCEDURE SP_ViewPenaltyDetailsManager(IN p_SiteID INT)
BEGIN
  SELECT p.Penalty_ID, p.Penalty_Type, s.Site_Name AS SiteName, p.Charges, p.Reason, p.Description, p.Status
    FROM Penalty p
    LEFT JOIN Site s ON s.Site_ID = p.Site_ID
   WHERE p.Site_ID = p_SiteID
   ORDER BY p.Penalty_Type;
END //

CREATE OR REPLACE PROCEDURE SP_GetPenaltyDetailsBYID(IN p_ID INT)
BEGIN
  SELECT p.Penalty_ID, p.Penalty_Type, s.Site_Name AS SiteName, p.Charges, p.Reason, p.Description, p.Status
    FROM Penalty p
    LEFT JOIN Site s ON s.Site_ID = p.Site_ID
   WHERE p.Penalty_ID = p_ID;
END //

-- -----------------------------------------------------------------------------
-- Pass types (per site and vehicle type)
-- -----------------------------------------------------------------------------

-- RDR: new Pass_ID, or 0 when the site already has that pass for the vehicle type.
CREATE OR REPLACE PROCEDURE SP_SavePassDetails(
  IN p_Pass_Type    VARCHAR(150),
  IN p_SiteName     VARCHAR(150),
  IN p_Vehicle_Type VARCHAR(100),
  IN p_Validity     VARCHAR(50),
  IN p_ValidityDays VARCHAR(10),
  IN p_Amount       VARCHAR(50),
  IN p_CreatedBy    VARCHAR(150),
  IN p_SSitename    VARCHAR(150),
  IN p_Designation  VARCHAR(20)
)
BEGIN
  DECLARE v_site INT DEFAULT FN_MasterSiteID(p_SiteName);
  DECLARE v_type INT DEFAULT FN_MasterVehicleTypeID(p_Vehicle_Type);
  DECLARE v_id INT DEFAULT 0;
  IF NOT EXISTS (SELECT 1 FROM PassType
                  WHERE Site_ID = v_site AND VehicleType_ID = v_type AND Pass_Type = TRIM(p_Pass_Type)) THEN
    INSERT INTO PassType (Pass_Type, Site_ID, VehicleType_ID, Validity, ValidityDays, Amount, Status, CreatedBy, CreatedDate)
    VALUES (TRIM(p_Pass_Type), v_site, v_type, p_Validity, p_ValidityDays, p_Amount, 1, p_CreatedBy, NOW(3));
    SET v_id = LAST_INSERT_ID();
    INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
    VALUES ('Insert', p_CreatedBy, p_SSitename, p_Designation, NOW(3), v_id,
            CONCAT('Pass ', TRIM(p_Pass_Type), ' / ', TRIM(p_SiteName), ' / ', TRIM(p_Vehicle_Type)));
  END IF;
  SELECT v_id AS Result;
END //

CREATE OR REPLACE PROCEDURE SP_UpdatePassDetails(
  IN p_Pass_ID      INT,
  IN p_Pass_Type    VARCHAR(150),
  IN p_SiteName     VARCHAR(150),
  IN p_Vehicle_Type VARCHAR(100),
  IN p_Validity     VARCHAR(50),
  IN p_ValidityDays VARCHAR(10),
  IN p_Amount       VARCHAR(50),
  IN p_updateby     VARCHAR(150),
  IN p_SSitename    VARCHAR(150),
  IN p_Designation  VARCHAR(20)
)
BEGIN
  UPDATE PassType
     SET Pass_Type = TRIM(p_Pass_Type), Site_ID = FN_MasterSiteID(p_SiteName),
         VehicleType_ID = FN_MasterVehicleTypeID(p_Vehicle_Type), Validity = p_Validity,
         ValidityDays = p_ValidityDays, Amount = p_Amount, UpdatedBy = p_updateby, UpdatedDate = NOW(3)
   WHERE Pass_ID = p_Pass_ID;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Update', p_updateby, p_SSitename, p_Designation, NOW(3), p_Pass_ID,
          CONCAT('Pass ', TRIM(p_Pass_Type), ' / ', TRIM(p_SiteName), ' / ', TRIM(p_Vehicle_Type)));
END //

CREATE OR REPLACE PROCEDURE SP_DeletePassDetails(
  IN p_Pass_ID     INT,
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  SELECT 'Delete', p_updateby, p_SSitename, p_Designation, NOW(3), Pass_ID, CONCAT('Pass ', Pass_Type)
    FROM PassType WHERE Pass_ID = p_Pass_ID;
  DELETE FROM PassType WHERE Pass_ID = p_Pass_ID;
END //

CREATE OR REPLACE PROCEDURE SP_ViewPassDetails()
BEGIN
  SELECT p.Pass_ID, p.Pass_Type, s.Site_Name AS SiteName, v.Vehicles_Type AS Vehicle_Type,
         p.Validity, p.ValidityDays, p.Amount, p.Status
    FROM PassType p
    LEFT JOIN Site s ON s.Site_ID = p.Site_ID
    LEFT JOIN VehicleType v ON v.ID = p.VehicleType_ID
   ORDER BY s.Site_Name, p.Pass_Type;
END //

CREATE OR REPLACE PROCEDURE SP_ViewPassDetailsManager(IN p_SiteID INT)
BEGIN
  SELECT p.Pass_ID, p.Pass_Type, s.Site_Name AS SiteName, v.Vehicles_Type AS Vehicle_Type,
         p.Validity, p.ValidityDays, p.Amount, p.Status
    FROM PassType p
    LEFT JOIN Site s ON s.Site_ID = p.Site_ID
    LEFT JOIN VehicleType v ON v.ID = p.VehicleType_ID
   WHERE p.Site_ID = p_SiteID
   ORDER BY p.Pass_Type;
END //

CREATE OR REPLACE PROCEDURE SP_GetPassDetailsByID(IN p_PassID INT)
BEGIN
  SELECT p.Pass_ID, p.Pass_Type, s.Site_Name AS SiteName, v.Vehicles_Type AS Vehicle_Type,
         p.Validity, p.ValidityDays, p.Amount, p.Status
    FROM PassType p
    LEFT JOIN Site s ON s.Site_ID = p.Site_ID
    LEFT JOIN VehicleType v ON v.ID = p.VehicleType_ID
   WHERE p.Pass_ID = p_PassID;
END //

-- -----------------------------------------------------------------------------
-- Receipt-number prefixes (one per site)
-- -----------------------------------------------------------------------------

-- NQ<0. A site that already has a prefix is refused by the table's unique key.
CREATE OR REPLACE PROCEDURE SP_SaveReceiptInitalDetails(
  IN p_ReceiptInitial VARCHAR(50),
  IN p_SiteName       VARCHAR(150),
  IN p_CreatedBy      VARCHAR(150),
  IN p_SSitename      VARCHAR(150),
  IN p_Designation    VARCHAR(20)
)
BEGIN
  DECLARE v_site INT DEFAULT FN_MasterSiteID(p_SiteName);
  DECLARE v_id INT;
  INSERT INTO ReceiptInitial (ReceiptInitial, Site_ID, Status, CreatedBy, CreatedDate)
  VALUES (TRIM(p_ReceiptInitial), v_site, 1, p_CreatedBy, NOW(3));
  SET v_id = LAST_INSERT_ID();
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Insert', p_CreatedBy, p_SSitename, p_Designation, NOW(3), v_id,
          CONCAT('Receipt Initial ', TRIM(p_ReceiptInitial), ' / ', TRIM(p_SiteName)));
END //

CREATE OR REPLACE PROCEDURE SP_UpdateReceiptNumDetails(
  IN p_Receipt_ID     INT,
  IN p_ReceiptInitial VARCHAR(50),
  IN p_SiteName       VARCHAR(150),
  IN p_SSitename      VARCHAR(150),
  IN p_Designation    VARCHAR(20),
  IN p_updateby       VARCHAR(150)
)
BEGIN
  UPDATE ReceiptInitial
     SET ReceiptInitial = TRIM(p_ReceiptInitial), Site_ID = FN_MasterSiteID(p_SiteName),
         UpdatedBy = p_updateby, UpdatedDate = NOW(3)
   WHERE ID = p_Receipt_ID;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Update', p_updateby, p_SSitename, p_Designation, NOW(3), p_Receipt_ID,
          CONCAT('Receipt Initial ', TRIM(p_ReceiptInitial), ' / ', TRIM(p_SiteName)));
END //

CREATE OR REPLACE PROCEDURE SP_DeleteReceiptInitialDetails(
  IN p_Recept_ID   INT,
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  SELECT 'Delete', p_updateby, p_SSitename, p_Designation, NOW(3), ID, CONCAT('Receipt Initial ', ReceiptInitial)
    FROM ReceiptInitial WHERE ID = p_Recept_ID;
  DELETE FROM ReceiptInitial WHERE ID = p_Recept_ID;
END //

CREATE OR REPLACE PROCEDURE SP_ViewReceiptIntialDetails()
BEGIN
  SELECT r.ID, r.ReceiptInitial, s.Site_Name AS SiteName, r.Status
    FROM ReceiptInitial r
    LEFT JOIN Site s ON s.Site_ID = r.Site_ID
   ORDER BY s.Site_Name;
END //

-- The prefixes of the sites allocated to the user.
CREATE OR REPLACE PROCEDURE SP_ViewReceiptIntialDetailsManager(IN p_UserID INT)
BEGIN
  SELECT r.ID, r.ReceiptInitial, s.Site_Name AS SiteName, r.Status
    FROM ReceiptInitial r
    JOIN SiteAllocation sa ON sa.Site_ID = r.Site_ID AND sa.User_ID = p_UserID AND sa.Status = 1
    LEFT JOIN Site s ON s.Site_ID = r.Site_ID
   ORDER BY s.Site_Name;
END //

CREATE OR REPLACE PROCEDURE SP_GetReceiptIntialDetailsByID(IN p_ReceiptID INT)
BEGIN
  SELECT r.ID, r.ReceiptInitial, s.Site_Name AS SiteName, r.Status
    FROM ReceiptInitial r
    LEFT JOIN Site s ON s.Site_ID = r.Site_ID
   WHERE r.ID = p_ReceiptID;
END //

DELIMITER ;
