-- =============================================================================
-- ParkingSystem database for MariaDB 10.11. You can run this script again: it
-- creates only what is missing, seeds without overwriting, and replaces procedures.
--   mariadb [-S socket | -h host -P port] < db/schema.sql
--
-- CONVENTIONS FOR EVERY PROCEDURE (the TDS stand-in in stubs/ runs CALL <proc>(...))
--  * Parameters are named p_<caller's @ name>, spelled as the C# spells it
--    (@ErroMessage -> p_ErroMessage). The stand-in matches them case-insensitively
--    after trimming the name, refuses a name the procedure does not declare (as
--    SQL Server does), and passes NULL for any parameter the caller did not
--    send (C# null) or sent as DBNull. A parameter that needs a default uses
--    COALESCE(p_x, <default>) in the body.
--  * Procedure names are spelled exactly as the callers spell them
--    (SP_GetEmailCreadential, sp_GetVehiclesTypes, ...).
--  * ExecuteNonQuery returns -1 (SQL Server's SET NOCOUNT ON) unless the procedure's
--    COMMENT is exactly 'NOCOUNT OFF'. With that comment it returns the number of
--    affected rows of the procedure's LAST statement, so the counted UPDATE comes
--    last. Only SP_GetDeassignDevice and SP_GetDeassignSite need it.
--  * Save procedures read with ExecuteReader (RDR) SELECT exactly one row whose
--    first column is an INTEGER: > 0 (new id or 1) if inserted, 0 if a duplicate.
--    It must not be a BOOLEAN, NULL or a decimal, and it must be the first result set.
--  * Every write that receives the audit trio (@CreatedBy / @updateby / @Createby,
--    @SSitename, @Designation) also inserts one row into ActivityLog:
--      INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType,
--                               ActivityDate, ActivityID, ActivityForName)
--      VALUES ('Insert'|'Update'|'Delete'|'Allocate'|'DeAllocate'|'Distribute'|'Scrap',
--              p_CreatedBy, p_SSitename, p_Designation, NOW(3), <record id>, <what>);
--    SP_ViewActivity / SP_ViewActivityByManger return the columns ID, ActivityType,
--    UserName, SiteName, ActivityDate, ActivityID, ActivityForName, UserType.
--  * Return the column names the callers read, exactly (DataTable lookup is
--    exact first, then case-insensitive; two columns differing only by case throw).
--  * Status columns are BOOLEAN NOT NULL DEFAULT 1, which the client receives as bit
--    "True"/"False". "True"/"False" text posted back as @status is stored with
--    (UPPER(p_status) IN ('TRUE','1')).
--  * Integer values the C# reads with Convert.ToInt32(x.ToString()) must be INT
--    columns or variables. COUNT(*) is BIGINT: select it into an INT variable first.
--  * Date/time columns are DATETIME(3), the same precision as SQL Server datetime.
--  * Values are always passed as parameters. Procedures never build SQL from strings.
-- =============================================================================

SET NAMES utf8mb4;
-- Procedures keep the sql_mode in force when they were created, so fix it here.
SET SESSION sql_mode = 'STRICT_TRANS_TABLES,ERROR_FOR_DIVISION_BY_ZERO,NO_ENGINE_SUBSTITUTION';

CREATE DATABASE IF NOT EXISTS ParkingSystem
  CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
USE ParkingSystem;

-- Foreign-key columns are indexed but have no FOREIGN KEY constraints. Each delete
-- procedure decides between a hard delete and a soft delete (Status = 0).

-- -----------------------------------------------------------------------------
-- 1. Site
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS Site (
  Site_ID       INT NOT NULL AUTO_INCREMENT,
  Site_Name     VARCHAR(150) NOT NULL,
  SiteType      VARCHAR(20)  NOT NULL DEFAULT 'FlatRate',   -- 'FlatRate' / 'ProRate'
  SiteTypebit   BOOLEAN      NOT NULL DEFAULT 1,            -- 1 = FlatRate, 0 = ProRate
  Contact_No    VARCHAR(10)  NULL,
  GSTNumber     VARCHAR(15)  NULL,
  Address       VARCHAR(500) NULL,
  Description   VARCHAR(500) NULL,
  Start_Date    DATETIME(3)  NULL,
  End_Date      DATETIME(3)  NULL,
  Status        BOOLEAN      NOT NULL DEFAULT 1,
  CreatedBy     VARCHAR(150) NULL,
  CreatedDate   DATETIME(3)  NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  UpdatedBy     VARCHAR(150) NULL,
  UpdatedDate   DATETIME(3)  NULL,
  PRIMARY KEY (Site_ID),
  UNIQUE KEY UQ_Site_Name (Site_Name)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 2. Employee (HR users: Manager / Supervisor / Operator, and their logins)
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS Employee (
  User_ID           INT NOT NULL AUTO_INCREMENT,
  User_Name         VARCHAR(150) NOT NULL,
  Email_ID          VARCHAR(150) NOT NULL,
  UserLogInID       VARCHAR(150) NULL,                       -- set by SP_SaveSiteAllocations
  Password          VARCHAR(100) CHARACTER SET utf8mb4 COLLATE utf8mb4_bin NULL,  -- plain text, case-sensitive
  Mobil_No          VARCHAR(20)  NULL,
  VerifyDocument    VARCHAR(200) NULL,
  User_Type         VARCHAR(20)  NOT NULL,                   -- 'Manager' / 'Supervisor' / 'Operator' (exact case)
  Birth_Date        DATETIME(3)  NOT NULL,
  Gender            VARCHAR(20)  NULL,
  Description       VARCHAR(500) NULL,
  Address           VARCHAR(500) NULL,
  ResetPasswordCode VARCHAR(20) CHARACTER SET utf8mb4 COLLATE utf8mb4_bin NULL,
  Status            BOOLEAN      NOT NULL DEFAULT 1,
  CreatedBy         VARCHAR(150) NULL,
  CreatedDate       DATETIME(3)  NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  UpdatedBy         VARCHAR(150) NULL,
  UpdatedDate       DATETIME(3)  NULL,
  PRIMARY KEY (User_ID),
  UNIQUE KEY UQ_Employee_Email_ID (Email_ID),
  UNIQUE KEY UQ_Employee_UserLogInID (UserLogInID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 3. AdminLogin (administrators; read by SP_AdminAuthentication)
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS AdminLogin (
  ID            INT NOT NULL AUTO_INCREMENT,
  UserName      VARCHAR(150) NOT NULL,
  EmailID       VARCHAR(150) NOT NULL,
  Password      VARCHAR(100) CHARACTER SET utf8mb4 COLLATE utf8mb4_bin NOT NULL,  -- plain text, case-sensitive
  LoginType     VARCHAR(20)  NOT NULL DEFAULT 'Admin',
  Createby      VARCHAR(150) NULL,                          -- spelled so
  SiteID        INT          NOT NULL DEFAULT 0,            -- 0 = no particular site
  SiteName      VARCHAR(150) NOT NULL DEFAULT '',
  Status        BOOLEAN      NOT NULL DEFAULT 1,
  CreatedDate   DATETIME(3)  NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  UpdatedBy     VARCHAR(150) NULL,
  UpdatedDate   DATETIME(3)  NULL,
  PRIMARY KEY (ID),
  UNIQUE KEY UQ_AdminLogin_EmailID (EmailID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 4. SiteAllocation (user <-> site). One row per pair; de-allocation sets
--    Status = 0 and re-allocation sets it back to 1 (ON DUPLICATE KEY UPDATE).
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS SiteAllocation (
  ID            INT NOT NULL AUTO_INCREMENT,
  User_ID       INT NOT NULL,
  Site_ID       INT NOT NULL,
  Status        BOOLEAN      NOT NULL DEFAULT 1,
  CreatedBy     VARCHAR(150) NULL,
  CreatedDate   DATETIME(3)  NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  UpdatedBy     VARCHAR(150) NULL,
  UpdatedDate   DATETIME(3)  NULL,
  PRIMARY KEY (ID),
  UNIQUE KEY UQ_SiteAllocation_User_Site (User_ID, Site_ID),
  KEY IX_SiteAllocation_Site (Site_ID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 5. Device (handheld devices)
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS Device (
  DeviceID               INT NOT NULL AUTO_INCREMENT,
  DeviceName             VARCHAR(150) NOT NULL,
  ModelName              VARCHAR(150) NULL,
  SerialNumber           VARCHAR(100) NULL,
  UniqueIdentificationNo VARCHAR(100) NULL,
  Companyname            VARCHAR(150) NULL,
  Site_ID                INT          NULL,
  Description            VARCHAR(500) NULL,
  IMEINumber             VARCHAR(50)  NOT NULL,
  MobileNumber           VARCHAR(20)  NULL,
  Sim1Number             VARCHAR(30)  NULL,
  Status                 BOOLEAN      NOT NULL DEFAULT 1,
  CreatedBy              VARCHAR(150) NULL,
  CreatedDate            DATETIME(3)  NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  UpdatedBy              VARCHAR(150) NULL,
  UpdatedDate            DATETIME(3)  NULL,
  PRIMARY KEY (DeviceID),
  UNIQUE KEY UQ_Device_IMEINumber (IMEINumber),
  KEY IX_Device_Site (Site_ID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 6. DeviceAllocation (user <-> site <-> device). This is a history table: it is
--    not unique, de-allocation sets Status = 0, and a re-allocation inserts a new row.
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS DeviceAllocation (
  ID            INT NOT NULL AUTO_INCREMENT,
  User_ID       INT NOT NULL,
  Site_ID       INT NOT NULL,
  DeviceID      INT NOT NULL,
  Status        BOOLEAN      NOT NULL DEFAULT 1,
  CreatedBy     VARCHAR(150) NULL,
  CreatedDate   DATETIME(3)  NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  UpdatedBy     VARCHAR(150) NULL,
  UpdatedDate   DATETIME(3)  NULL,
  PRIMARY KEY (ID),
  KEY IX_DeviceAllocation_User_Site (User_ID, Site_ID),
  KEY IX_DeviceAllocation_Device (DeviceID),
  KEY IX_DeviceAllocation_Site (Site_ID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 7. VehicleType. Names are global and unique. SettingPassController treats ID 48
--    as "not selected".
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS VehicleType (
  ID            INT NOT NULL AUTO_INCREMENT,
  Vehicles_Type VARCHAR(100) NOT NULL,
  Description   VARCHAR(500) NULL,
  Status        BOOLEAN      NOT NULL DEFAULT 1,
  CreatedBy     VARCHAR(150) NULL,
  CreatedDate   DATETIME(3)  NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  UpdatedBy     VARCHAR(150) NULL,
  UpdatedDate   DATETIME(3)  NULL,
  PRIMARY KEY (ID),
  UNIQUE KEY UQ_VehicleType_Vehicles_Type (Vehicles_Type)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 8. Rate (one per site and vehicle type; flat or pro-rate). The app's rate slabs
--    come from these columns: initial amount = R_Amount, subsequent rate =
--    Extra_Hour_Charge.
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS Rate (
  Rate_ID                 INT NOT NULL AUTO_INCREMENT,
  Site_ID                 INT NOT NULL,
  VehicleType_ID          INT NOT NULL,
  SiteTypename            VARCHAR(20)   NOT NULL DEFAULT 'FlatRate',  -- 'FlatRate' / 'ProRate'
  R_Amount                DECIMAL(10,2) NOT NULL DEFAULT 0,
  Free_Minutes            INT           NOT NULL DEFAULT 0,
  Extra_Hour_Charge       DECIMAL(10,2) NULL,
  Night_Charge            DECIMAL(10,2) NULL,
  Night_Charge_Start_Time DATETIME(3)   NULL,
  Night_Charge_End_Time   DATETIME(3)   NULL,
  Status                  BOOLEAN       NOT NULL DEFAULT 1,
  CreatedByID             INT           NULL,
  UpdatedByID             INT           NULL,
  CreatedBy               VARCHAR(150)  NULL,
  CreatedDate             DATETIME(3)   NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  UpdatedBy               VARCHAR(150)  NULL,
  UpdatedDate             DATETIME(3)   NULL,
  PRIMARY KEY (Rate_ID),
  UNIQUE KEY UQ_Rate_Site_VehicleType (Site_ID, VehicleType_ID),
  KEY IX_Rate_VehicleType (VehicleType_ID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 9. Penalty (penalty types and charges per site)
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS Penalty (
  Penalty_ID    INT NOT NULL AUTO_INCREMENT,
  Penalty_Type  VARCHAR(150)  NOT NULL,
  Site_ID       INT           NOT NULL,
  Charges       DECIMAL(10,2) NOT NULL DEFAULT 0,
  Reason        VARCHAR(500)  NULL,
  Description   VARCHAR(500)  NULL,
  Status        BOOLEAN       NOT NULL DEFAULT 1,
  CreatedBy     VARCHAR(150)  NULL,
  CreatedDate   DATETIME(3)   NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  UpdatedBy     VARCHAR(150)  NULL,
  UpdatedDate   DATETIME(3)   NULL,
  PRIMARY KEY (Penalty_ID),
  UNIQUE KEY UQ_Penalty_Site_Type (Site_ID, Penalty_Type)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 10. PassType (pass settings per site and vehicle type)
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS PassType (
  Pass_ID        INT NOT NULL AUTO_INCREMENT,
  Pass_Type      VARCHAR(150)  NOT NULL,
  Site_ID        INT           NOT NULL,
  VehicleType_ID INT           NOT NULL,
  Validity       VARCHAR(50)   NULL,           -- 'Monthly' / 'Quarterly' / ...
  ValidityDays   INT           NOT NULL DEFAULT 0,
  Amount         DECIMAL(10,2) NOT NULL DEFAULT 0,
  Status         BOOLEAN       NOT NULL DEFAULT 1,
  CreatedBy      VARCHAR(150)  NULL,
  CreatedDate    DATETIME(3)   NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  UpdatedBy      VARCHAR(150)  NULL,
  UpdatedDate    DATETIME(3)   NULL,
  PRIMARY KEY (Pass_ID),
  UNIQUE KEY UQ_PassType_Site_Vehicle_Type (Site_ID, VehicleType_ID, Pass_Type),
  KEY IX_PassType_VehicleType (VehicleType_ID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 11. Tax (global, no site)
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS Tax (
  Tax_ID        INT NOT NULL AUTO_INCREMENT,
  Tax_Name      VARCHAR(150)  NOT NULL,
  Amount        DECIMAL(12,4) NOT NULL DEFAULT 0,
  Description   VARCHAR(500)  NULL,
  Status        BOOLEAN       NOT NULL DEFAULT 1,
  CreatedBy     VARCHAR(150)  NULL,
  CreatedDate   DATETIME(3)   NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  UpdatedBy     VARCHAR(150)  NULL,
  UpdatedDate   DATETIME(3)   NULL,
  PRIMARY KEY (Tax_ID),
  UNIQUE KEY UQ_Tax_Name (Tax_Name)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 12. ReceiptInitial (one receipt-number prefix per site)
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS ReceiptInitial (
  ID             INT NOT NULL AUTO_INCREMENT,
  ReceiptInitial VARCHAR(50)  NOT NULL,
  Site_ID        INT          NOT NULL,
  Status         BOOLEAN      NOT NULL DEFAULT 1,
  CreatedBy      VARCHAR(150) NULL,
  CreatedDate    DATETIME(3)  NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  UpdatedBy      VARCHAR(150) NULL,
  UpdatedDate    DATETIME(3)  NULL,
  PRIMARY KEY (ID),
  UNIQUE KEY UQ_ReceiptInitial_Site (Site_ID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 13-16. State > District > City > Area
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS State (
  State_ID      INT NOT NULL AUTO_INCREMENT,
  State_Name    VARCHAR(150) NOT NULL,
  Status        BOOLEAN      NOT NULL DEFAULT 1,
  CreatedBy     VARCHAR(150) NULL,
  CreatedDate   DATETIME(3)  NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  UpdatedBy     VARCHAR(150) NULL,
  UpdatedDate   DATETIME(3)  NULL,
  PRIMARY KEY (State_ID),
  UNIQUE KEY UQ_State_Name (State_Name)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE IF NOT EXISTS District (
  Dist_ID       INT NOT NULL AUTO_INCREMENT,
  Dist_Name     VARCHAR(150) NOT NULL,
  State_ID      INT          NOT NULL,
  Status        BOOLEAN      NOT NULL DEFAULT 1,
  CreatedBy     VARCHAR(150) NULL,
  CreatedDate   DATETIME(3)  NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  UpdatedBy     VARCHAR(150) NULL,
  UpdatedDate   DATETIME(3)  NULL,
  PRIMARY KEY (Dist_ID),
  UNIQUE KEY UQ_District_State_Name (State_ID, Dist_Name),
  KEY IX_District_Name (Dist_Name)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE IF NOT EXISTS City (
  City_ID       INT NOT NULL AUTO_INCREMENT,
  City_Name     VARCHAR(150) NOT NULL,
  Dist_ID       INT          NOT NULL,
  Status        BOOLEAN      NOT NULL DEFAULT 1,
  CreatedBy     VARCHAR(150) NULL,
  CreatedDate   DATETIME(3)  NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  UpdatedBy     VARCHAR(150) NULL,
  UpdatedDate   DATETIME(3)  NULL,
  PRIMARY KEY (City_ID),
  UNIQUE KEY UQ_City_District_Name (Dist_ID, City_Name),
  KEY IX_City_Name (City_Name)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE IF NOT EXISTS Area (
  AreaID        INT NOT NULL AUTO_INCREMENT,
  AreaName      VARCHAR(150) NOT NULL,
  City_ID       INT          NOT NULL,
  Status        BOOLEAN      NOT NULL DEFAULT 1,
  CreatedBy     VARCHAR(150) NULL,
  CreatedDate   DATETIME(3)  NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  UpdatedBy     VARCHAR(150) NULL,
  UpdatedDate   DATETIME(3)  NULL,
  PRIMARY KEY (AreaID),
  UNIQUE KEY UQ_Area_City_Name (City_ID, AreaName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 17. Inventory (stock items; resolved by ProductName)
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS Inventory (
  ID            INT NOT NULL AUTO_INCREMENT,
  ProductName   VARCHAR(150) NOT NULL,
  ModelName     VARCHAR(150) NULL,
  CompanyName   VARCHAR(150) NULL,
  Quantity      INT          NOT NULL DEFAULT 0,
  Instock       INT          NOT NULL DEFAULT 0,
  OnField       INT          NOT NULL DEFAULT 0,
  Trash         INT          NOT NULL DEFAULT 0,
  Total         INT          NOT NULL DEFAULT 0,
  Description   VARCHAR(500) NULL,
  CreateDate    DATETIME(3)  NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  Status        BOOLEAN      NOT NULL DEFAULT 1,
  CreatedBy     VARCHAR(150) NULL,
  UpdatedBy     VARCHAR(150) NULL,
  UpdatedDate   DATETIME(3)  NULL,
  PRIMARY KEY (ID),
  UNIQUE KEY UQ_Inventory_ProductName (ProductName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 18. Distribution (inventory item -> site; one row per pair, upserted)
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS Distribution (
  ID              INT NOT NULL AUTO_INCREMENT,
  InvestID        INT          NOT NULL,      -- Inventory.ID
  Site_ID         INT          NOT NULL,
  ProductQuantity INT          NOT NULL DEFAULT 0,
  Trash           INT          NOT NULL DEFAULT 0,
  Description     VARCHAR(500) NULL,
  CreateDate      DATETIME(3)  NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  Status          BOOLEAN      NOT NULL DEFAULT 1,
  CreatedBy       VARCHAR(150) NULL,
  UpdatedBy       VARCHAR(150) NULL,
  UpdatedDate     DATETIME(3)  NULL,
  PRIMARY KEY (ID),
  UNIQUE KEY UQ_Distribution_Invest_Site (InvestID, Site_ID),
  KEY IX_Distribution_Site (Site_ID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 19. Scrap (scrapped-device log; written by SP_AddScrapDevice)
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS Scrap (
  ID            INT NOT NULL AUTO_INCREMENT,
  InvestID      INT          NULL,            -- Inventory.ID
  ProductName   VARCHAR(150) NULL,            -- @InventoryName as sent
  Site_ID       INT          NULL,
  DeviceName    VARCHAR(150) NULL,            -- @DeviceName as sent (id, number or name)
  ScrapCount    INT          NOT NULL DEFAULT 0,
  Reason        VARCHAR(500) NULL,
  CreatedBy     VARCHAR(150) NULL,
  CreatedDate   DATETIME(3)  NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  UpdatedBy     VARCHAR(150) NULL,
  UpdatedDate   DATETIME(3)  NULL,
  PRIMARY KEY (ID),
  KEY IX_Scrap_Site_Invest (Site_ID, InvestID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 20. CustomerEntry (manual parking entry; SP_SaveCustomerDetails)
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS CustomerEntry (
  ID            INT NOT NULL AUTO_INCREMENT,
  Full_Name     VARCHAR(150)  NULL,
  Email_ID      VARCHAR(150)  NULL,
  Mobile_No     VARCHAR(20)   NULL,
  Cust_Type     VARCHAR(50)   NULL,
  Gender        VARCHAR(20)   NULL,
  Address       VARCHAR(500)  NULL,
  VehicleNumber VARCHAR(20)   NULL,
  VehicleType   VARCHAR(100)  NULL,            -- vehicle-type name as sent
  Amount        DECIMAL(10,2) NULL,
  Rate_ID       INT           NULL,
  Intime        VARCHAR(50)   NULL,            -- halves of the "start - end" text, stored as sent
  OutTime       VARCHAR(50)   NULL,
  IsPrepaid     BOOLEAN       NOT NULL DEFAULT 0,
  Deviceid      INT           NULL,
  Userid        INT           NULL,
  Siteid        INT           NULL,
  CreatedBy     VARCHAR(150)  NULL,
  CreatedDate   DATETIME(3)   NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  PRIMARY KEY (ID),
  KEY IX_CustomerEntry_Vehicle (VehicleNumber),
  KEY IX_CustomerEntry_Site (Siteid)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 21. ParkingTransaction (vehicle in/out). The handheld API writes it (in/out
--     requests, ID = idParkingRequest). SP_GetVehicleReports*,
--     SP_GetTotalAmountVehicleReport read it.
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS ParkingTransaction (
  ID             INT NOT NULL AUTO_INCREMENT,
  ReceiptNumber  VARCHAR(50)   NULL,
  Site_ID        INT           NOT NULL,
  Device_ID      INT           NULL,
  User_ID        INT           NULL,           -- the operator (idUser)
  VehicleType_ID INT           NULL,
  Vehicle_No     VARCHAR(20)   NOT NULL,
  Rate_ID        INT           NULL,
  Rate_Amount    DECIMAL(10,2) NULL,           -- the app's "rate"
  InTime         DATETIME(3)   NOT NULL,
  OutTime        DATETIME(3)   NULL,           -- NULL while the vehicle is inside
  ParkingAmount  DECIMAL(10,2) NOT NULL DEFAULT 0,
  IsPrepaid      BOOLEAN       NOT NULL DEFAULT 0,
  IsPrint        BOOLEAN       NOT NULL DEFAULT 0,
  PassReceipt_ID INT           NULL,           -- the app's passID, if a pass applied
  CreatedDate    DATETIME(3)   NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  UpdatedDate    DATETIME(3)   NULL,
  PRIMARY KEY (ID),
  UNIQUE KEY UQ_ParkingTransaction_Site_Receipt (Site_ID, ReceiptNumber),
  KEY IX_ParkingTransaction_Site_InTime (Site_ID, InTime),
  KEY IX_ParkingTransaction_Vehicle (Vehicle_No, OutTime),
  KEY IX_ParkingTransaction_User (User_ID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 22. ActivityLog (one row per audited write; SP_ViewActivity*)
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS ActivityLog (
  ID              INT NOT NULL AUTO_INCREMENT,
  ActivityType    VARCHAR(50)  NOT NULL,      -- Insert / Update / Delete / Allocate / DeAllocate / Distribute / Scrap
  UserName        VARCHAR(150) NULL,          -- @CreatedBy / @updateby / @Createby
  SiteName        VARCHAR(150) NULL,          -- @SSitename (the actor's login site)
  UserType        VARCHAR(20)  NULL,          -- @Designation
  ActivityDate    DATETIME(3)  NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  ActivityID      VARCHAR(50)  NULL,          -- id of the affected record
  ActivityForName VARCHAR(255) NULL,          -- what it was for (entity / record name)
  PRIMARY KEY (ID),
  KEY IX_ActivityLog_User (UserName),
  KEY IX_ActivityLog_Site (SiteName),
  KEY IX_ActivityLog_Date (ActivityDate)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 23. ErrorLog (SP_SaveErrorDetails)
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS ErrorLog (
  ErrorID       INT NOT NULL AUTO_INCREMENT,
  ErrorMessage  LONGTEXT     NULL,
  ErrorLine     INT          NULL,
  ErrorPath     VARCHAR(1000) NULL,
  Method        LONGTEXT     NULL,
  ErrorType     VARCHAR(255) NULL,
  CreatedBy     VARCHAR(255) NULL,
  CreatedDate   DATETIME(3)  NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  PRIMARY KEY (ErrorID),
  KEY IX_ErrorLog_Date (CreatedDate)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- 24. EmailCredential (the outgoing SMTP account; SP_GetEmailCreadential)
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS EmailCredential (
  ID            INT NOT NULL AUTO_INCREMENT,
  UserEmail_ID  VARCHAR(150) NOT NULL,        -- From address and SMTP user name
  Password      VARCHAR(150) NOT NULL,        -- SMTP password
  Host          VARCHAR(150) NOT NULL,
  PortNumber    INT          NOT NULL,
  Status        BOOLEAN      NOT NULL DEFAULT 1,
  CreatedBy     VARCHAR(150) NULL,
  CreatedDate   DATETIME(3)  NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  UpdatedBy     VARCHAR(150) NULL,
  UpdatedDate   DATETIME(3)  NULL,
  PRIMARY KEY (ID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- -----------------------------------------------------------------------------
-- Mobile-app data behind AppServerCallController (ApiDbProcessor.AppUserLogin).
-- App users are Employee rows (UserLogInID + Password). Issued parking receipts
-- are stored in ParkingTransaction.
-- -----------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS AppSession (
  ID            INT NOT NULL AUTO_INCREMENT,
  EmailID       VARCHAR(150) NOT NULL,
  IMEI          VARCHAR(50)  NOT NULL,
  Token         VARCHAR(255) NOT NULL,
  User_ID       INT          NULL,
  Site_ID       INT          NULL,
  Device_ID     INT          NULL,
  LoginDate     DATETIME(3)  NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  LogoutDate    DATETIME(3)  NULL,
  Status        BOOLEAN      NOT NULL DEFAULT 1,   -- 1 = logged in
  PRIMARY KEY (ID),
  UNIQUE KEY UQ_AppSession_Token (Token),
  KEY IX_AppSession_Email_IMEI (EmailID, IMEI)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- Penalties issued by the handheld app (savePenaltydetails).
CREATE TABLE IF NOT EXISTS PenaltyReceipt (
  ID            INT NOT NULL AUTO_INCREMENT,
  PenaltyNumber VARCHAR(50)   NOT NULL,
  Site_ID       INT           NOT NULL,
  Device_ID     INT           NULL,
  User_ID       INT           NULL,
  Vehicle_No    VARCHAR(20)   NOT NULL,
  Penalty_Type  VARCHAR(150)  NOT NULL,
  No_Of_Time    INT           NOT NULL DEFAULT 1,
  Penalty_Rate  DECIMAL(10,2) NOT NULL DEFAULT 0,
  IsPrint       BOOLEAN       NOT NULL DEFAULT 0,
  Status        BOOLEAN       NOT NULL DEFAULT 1,
  CreatedDate   DATETIME(3)   NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  PRIMARY KEY (ID),
  UNIQUE KEY UQ_PenaltyReceipt_Site_Number (Site_ID, PenaltyNumber),
  KEY IX_PenaltyReceipt_Vehicle (Vehicle_No)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- Passes issued by the handheld app (savePassdetails). ID is the app's passID.
CREATE TABLE IF NOT EXISTS PassReceipt (
  ID                 INT NOT NULL AUTO_INCREMENT,
  PassNumber         VARCHAR(50)   NOT NULL,
  Pass_ID            INT           NULL,          -- PassType.Pass_ID
  Site_ID            INT           NOT NULL,
  Device_ID          INT           NULL,
  User_ID            INT           NULL,
  Vehicle_No         VARCHAR(20)   NOT NULL,
  VehicleType        VARCHAR(100)  NULL,
  Pass_Type          VARCHAR(150)  NULL,
  Validity           VARCHAR(50)   NULL,
  ValidityDays       INT           NOT NULL DEFAULT 0,
  Amount             DECIMAL(10,2) NOT NULL DEFAULT 0,
  Start_Date         DATETIME(3)   NOT NULL,
  End_Date           DATETIME(3)   NOT NULL,
  HolderName         VARCHAR(150)  NULL,
  HolderCompanyName  VARCHAR(150)  NULL,
  HolderDesignation  VARCHAR(150)  NULL,
  HolderEmail        VARCHAR(150)  NULL,
  HolderContact      VARCHAR(20)   NULL,
  IsPrint            BOOLEAN       NOT NULL DEFAULT 0,
  Status             BOOLEAN       NOT NULL DEFAULT 1,
  CreatedDate        DATETIME(3)   NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  PRIMARY KEY (ID),
  UNIQUE KEY UQ_PassReceipt_Site_Number (Site_ID, PassNumber),
  KEY IX_PassReceipt_Vehicle (Vehicle_No, VehicleType)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- =============================================================================
-- Seed rows (added only when missing; a re-run changes nothing)
-- =============================================================================

-- The portal administrator. SP_AdminAuthentication compares the password as plain text.
INSERT INTO AdminLogin (UserName, EmailID, Password, LoginType, Createby, SiteID, SiteName)
SELECT 'Administrator', 'admin@parking.local', 'Admin@123', 'Admin', 'System', 0, 'All Sites'
  FROM DUAL
 WHERE NOT EXISTS (SELECT 1 FROM AdminLogin WHERE EmailID = 'admin@parking.local');

-- The outgoing-mail account: a local SMTP sink on 127.0.0.1:2525, without SSL.
INSERT INTO EmailCredential (UserEmail_ID, Password, Host, PortNumber, Status, CreatedBy)
SELECT 'noreply@parking.local', 'smtp-password', '127.0.0.1', 2525, 1, 'System'
  FROM DUAL
 WHERE NOT EXISTS (SELECT 1 FROM EmailCredential);

-- =============================================================================
-- Procedures: log-in and error logging
-- =============================================================================
DELIMITER //

-- SP_HRAuthentication (FILL): one row per ACTIVE site allocation of an active
-- Manager / Supervisor / Operator. The first allocation comes first (row 0 = the
-- session site). Returns no rows when nothing matches, and UserLoginController then
-- tries SP_AdminAuthentication. The e-mail match ignores case; the password match
-- is case-sensitive.
CREATE OR REPLACE PROCEDURE SP_HRAuthentication(
  IN p_EmailID  LONGTEXT,      -- LONGTEXT: oversized input must not raise 'Data too long'
  IN p_Password LONGTEXT
)
BEGIN
  SELECT e.User_ID,
         e.User_Name,
         e.UserLogInID,
         e.User_Type,
         e.CreatedBy,
         s.Site_ID,
         s.Site_Name
    FROM Employee e
    JOIN SiteAllocation sa ON sa.User_ID = e.User_ID AND sa.Status = 1
    JOIN Site s            ON s.Site_ID  = sa.Site_ID AND s.Status = 1
   WHERE e.UserLogInID = TRIM(p_EmailID)
     AND e.Password IS NOT NULL
     AND e.Password = p_Password COLLATE utf8mb4_bin
     AND e.Status = 1
     AND e.User_Type IN ('Manager', 'Supervisor', 'Operator')
   ORDER BY sa.ID;
END //

-- SP_AdminAuthentication (FILL): exactly one row for an active admin, none otherwise.
-- SiteID is a non-null INT. SiteName is the site's current name if SiteID points
-- at a site, else the stored text.
CREATE OR REPLACE PROCEDURE SP_AdminAuthentication(
  IN p_EmailID  LONGTEXT,      -- LONGTEXT: oversized input must not raise 'Data too long'
  IN p_Password LONGTEXT
)
BEGIN
  SELECT a.ID,
         a.UserName,
         a.EmailID,
         a.LoginType,
         a.Createby,
         a.SiteID,
         COALESCE(s.Site_Name, a.SiteName) AS SiteName
    FROM AdminLogin a
    LEFT JOIN Site s ON s.Site_ID = a.SiteID
   WHERE a.EmailID = TRIM(p_EmailID)
     AND a.Password = p_Password COLLATE utf8mb4_bin
     AND a.Status = 1
   ORDER BY a.ID
   LIMIT 1;
END //

-- SP_SaveErrorDetails (NQ-ignored). It is called from catch blocks, so it must not
-- fail: every parameter may be NULL, and text is cut to fit its column.
CREATE OR REPLACE PROCEDURE SP_SaveErrorDetails(
  IN p_ErroMessage LONGTEXT,
  IN p_ErrorLine   INT,
  IN p_ErrorPath   LONGTEXT,
  IN p_Method      LONGTEXT,
  IN p_ErrorType   LONGTEXT,
  IN p_CreatedBy   LONGTEXT
)
BEGIN
  INSERT INTO ErrorLog (ErrorMessage, ErrorLine, ErrorPath, Method, ErrorType, CreatedBy, CreatedDate)
  VALUES (p_ErroMessage,
          p_ErrorLine,
          LEFT(p_ErrorPath, 1000),
          p_Method,
          LEFT(p_ErrorType, 255),
          LEFT(p_CreatedBy, 255),
          NOW(3));
END //

-- SP_GetEmailCreadential (FILL, row 0): the active outgoing-mail account.
CREATE OR REPLACE PROCEDURE SP_GetEmailCreadential()
BEGIN
  SELECT UserEmail_ID,
         Password,
         Host,
         PortNumber
    FROM EmailCredential
   WHERE Status = 1
   ORDER BY ID
   LIMIT 1;
END //

DELIMITER ;
