-- =============================================================================
-- Sites, users and site allocation: the procedures of SiteController,
-- SiteReportController, the site/user parts of EmployeeController and
-- Models/AdminClass.cs (SiteAllocationDeAllocation), plus the shared site look-ups
-- SP_GetSiteName, SP_GetSiteNameByUserID, SP_GetSiteNameID,
-- SP_ViewEmpByIDAllocatedSite, SP_ViewEmpNameByID and SP_GetSiteDetailsByName.
-- Conventions: see the header of db/schema.sql. Re-runnable.
--
-- Deleting a site or a user is a soft delete (Status = 0): the lists show it as
-- inactive and the drop-downs and log-in leave it out. A site allocation is one row
-- per user and site; de-assigning sets its Status to 0 and allocating again sets it
-- back to 1. Dates are given as text ("MM/dd/yyyy" from the forms) into DATETIME
-- parameters, and the edit look-ups hand them back as "MM/dd/yyyy" text, the format
-- EditSite parses.
-- =============================================================================

SET NAMES utf8mb4;
SET SESSION sql_mode = 'STRICT_TRANS_TABLES,ERROR_FOR_DIVISION_BY_ZERO,NO_ENGINE_SUBSTITUTION';
USE ParkingSystem;

DELIMITER //

-- ---------------------------------------------------------------------------
-- Sites
-- ---------------------------------------------------------------------------

-- RDR: the new Site_ID, or 0 when a site of that name exists.
CREATE OR REPLACE PROCEDURE SP_SaveSiteDetails(
  IN p_SiteName    VARCHAR(150),
  IN p_SiteType    VARCHAR(20),
  IN p_SiteTypebit BOOLEAN,
  IN p_Contact     VARCHAR(10),
  IN p_GSTNumber   VARCHAR(15),
  IN p_Address     VARCHAR(500),
  IN p_Description VARCHAR(500),
  IN p_StartDate   DATETIME,
  IN p_CreatedBy   VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  DECLARE v_id INT DEFAULT 0;
  IF NOT EXISTS (SELECT 1 FROM Site WHERE Site_Name = TRIM(p_SiteName)) THEN
    INSERT INTO Site (Site_Name, SiteType, SiteTypebit, Contact_No, GSTNumber, Address,
                      Description, Start_Date, End_Date, Status, CreatedBy)
    VALUES (TRIM(p_SiteName), p_SiteType, COALESCE(p_SiteTypebit, 0), p_Contact, p_GSTNumber,
            p_Address, p_Description, p_StartDate, NULL, 1, p_CreatedBy);
    SET v_id = LAST_INSERT_ID();
    INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
    VALUES ('Insert', p_CreatedBy, p_SSitename, p_Designation, NOW(3), v_id, CONCAT('Site: ', TRIM(p_SiteName)));
  END IF;
  SELECT v_id AS Result;
END //

-- All sites, active and inactive (Admin list).
CREATE OR REPLACE PROCEDURE SP_ViewSiteDetails()
BEGIN
  SELECT Site_ID, Site_Name, SiteType, Contact_No, GSTNumber, Address, Description,
         DATE_FORMAT(Start_Date, '%m/%d/%Y') AS Start_Date,
         DATE_FORMAT(End_Date, '%m/%d/%Y') AS End_Date,
         Status
    FROM Site
   ORDER BY Site_ID;
END //

CREATE OR REPLACE PROCEDURE SP_GetTotalSiteCount()
BEGIN
  SELECT COUNT(*) AS TotalCount FROM Site;
END //

CREATE OR REPLACE PROCEDURE SP_GetActiveSiteCount()
BEGIN
  SELECT COUNT(*) AS TotalCount FROM Site WHERE Status = 1;
END //

CREATE OR REPLACE PROCEDURE SP_GetInActiveSiteCount()
BEGIN
  SELECT COUNT(*) AS TotalCount FROM Site WHERE Status = 0;
END //

CREATE OR REPLACE PROCEDURE SP_GetSiteDetailsByID(IN p_SiteID INT)
BEGIN
  SELECT Site_ID, Site_Name, SiteType, SiteTypebit, Contact_No, GSTNumber, Address, Description,
         DATE_FORMAT(Start_Date, '%m/%d/%Y') AS Start_Date,
         DATE_FORMAT(End_Date, '%m/%d/%Y') AS End_Date,
         Status
    FROM Site
   WHERE Site_ID = p_SiteID;
END //

-- NQ<0. @EndDate and @status are not sent when empty: End_Date becomes NULL and the
-- status is kept. Renaming to another site's name fails on the unique key.
CREATE OR REPLACE PROCEDURE SP_UpdateSiteDetails(
  IN p_Site_ID     INT,
  IN p_SiteName    VARCHAR(150),
  IN p_SiteType    VARCHAR(20),
  IN p_SiteTypebit BOOLEAN,
  IN p_Contact     VARCHAR(10),
  IN p_GSTNumber   VARCHAR(15),
  IN p_Address     VARCHAR(500),
  IN p_Description VARCHAR(500),
  IN p_StartDate   DATETIME,
  IN p_EndDate     DATETIME,
  IN p_status      VARCHAR(10),
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  UPDATE Site
     SET Site_Name   = TRIM(p_SiteName),
         SiteType    = p_SiteType,
         SiteTypebit = COALESCE(p_SiteTypebit, SiteTypebit),
         Contact_No  = p_Contact,
         GSTNumber   = p_GSTNumber,
         Address     = p_Address,
         Description = p_Description,
         Start_Date  = p_StartDate,
         End_Date    = p_EndDate,
         Status      = COALESCE(UPPER(TRIM(p_status)) IN ('TRUE', '1'), Status),
         UpdatedBy   = p_updateby,
         UpdatedDate = NOW(3)
   WHERE Site_ID = p_Site_ID;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Update', p_updateby, p_SSitename, p_Designation, NOW(3), p_Site_ID, CONCAT('Site: ', TRIM(p_SiteName)));
END //

-- NQ<0. Soft delete: the site becomes inactive and gets an end date.
CREATE OR REPLACE PROCEDURE SP_DeleteSiteDetails(
  IN p_Site_ID     INT,
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  UPDATE Site
     SET Status = 0, End_Date = COALESCE(End_Date, NOW(3)), UpdatedBy = p_updateby, UpdatedDate = NOW(3)
   WHERE Site_ID = p_Site_ID;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  SELECT 'Delete', p_updateby, p_SSitename, p_Designation, NOW(3), p_Site_ID, CONCAT('Site: ', Site_Name)
    FROM Site WHERE Site_ID = p_Site_ID;
END //

-- The sites actively allocated to the user (a Manager), whatever the site's status.
CREATE OR REPLACE PROCEDURE SP_ViewSiteByManager(IN p_UserID INT)
BEGIN
  SELECT s.Site_ID, s.Site_Name, s.SiteType, s.Contact_No, s.GSTNumber, s.Address, s.Description,
         DATE_FORMAT(s.Start_Date, '%m/%d/%Y') AS Start_Date,
         DATE_FORMAT(s.End_Date, '%m/%d/%Y') AS End_Date,
         s.Status
    FROM SiteAllocation sa
    JOIN Site s ON s.Site_ID = sa.Site_ID
   WHERE sa.User_ID = p_UserID AND sa.Status = 1
   ORDER BY s.Site_ID;
END //

CREATE OR REPLACE PROCEDURE SP_GetTotalSiteCountManager(IN p_UserID INT)
BEGIN
  SELECT COUNT(*) AS TotalCount
    FROM SiteAllocation sa JOIN Site s ON s.Site_ID = sa.Site_ID
   WHERE sa.User_ID = p_UserID AND sa.Status = 1;
END //

CREATE OR REPLACE PROCEDURE SP_GetActiveSiteCountManager(IN p_UserID INT)
BEGIN
  SELECT COUNT(*) AS TotalCount
    FROM SiteAllocation sa JOIN Site s ON s.Site_ID = sa.Site_ID
   WHERE sa.User_ID = p_UserID AND sa.Status = 1 AND s.Status = 1;
END //

CREATE OR REPLACE PROCEDURE SP_GetInActiveSiteCountManager(IN p_UserID INT)
BEGIN
  SELECT COUNT(*) AS TotalCount
    FROM SiteAllocation sa JOIN Site s ON s.Site_ID = sa.Site_ID
   WHERE sa.User_ID = p_UserID AND sa.Status = 1 AND s.Status = 0;
END //

-- ---------------------------------------------------------------------------
-- Site look-ups shared with the other areas
-- ---------------------------------------------------------------------------

-- The active sites for the site drop-downs.
CREATE OR REPLACE PROCEDURE SP_GetSiteName()
BEGIN
  SELECT Site_ID, Site_Name FROM Site WHERE Status = 1 ORDER BY Site_Name;
END //

-- The same list, for the site-allocation checklist.
CREATE OR REPLACE PROCEDURE SP_GetSiteNameID()
BEGIN
  SELECT Site_ID, Site_Name FROM Site WHERE Status = 1 ORDER BY Site_Name;
END //

-- The active sites actively allocated to the user, first allocation first (the
-- log-in's session site). Callers send "@UserID " (trailing space).
CREATE OR REPLACE PROCEDURE SP_GetSiteNameByUserID(IN p_UserID INT)
BEGIN
  SELECT s.Site_ID, s.Site_Name
    FROM SiteAllocation sa
    JOIN Site s ON s.Site_ID = sa.Site_ID AND s.Status = 1
   WHERE sa.User_ID = p_UserID AND sa.Status = 1
   ORDER BY sa.ID;
END //

-- The same for user @ID (BindAllotedsite, the welcome mail).
CREATE OR REPLACE PROCEDURE SP_ViewEmpByIDAllocatedSite(IN p_ID INT)
BEGIN
  SELECT s.Site_ID, s.Site_Name
    FROM SiteAllocation sa
    JOIN Site s ON s.Site_ID = sa.Site_ID AND s.Status = 1
   WHERE sa.User_ID = p_ID AND sa.Status = 1
   ORDER BY sa.ID;
END //

CREATE OR REPLACE PROCEDURE SP_GetSiteDetailsByName(IN p_SiteName VARCHAR(150))
BEGIN
  SELECT Site_ID, Site_Name, Status FROM Site WHERE Site_Name = TRIM(p_SiteName);
END //

CREATE OR REPLACE PROCEDURE SP_ViewEmpNameByID(IN p_ID INT)
BEGIN
  SELECT User_ID, User_Name, Email_ID, User_Type, Status FROM Employee WHERE User_ID = p_ID;
END //

-- ---------------------------------------------------------------------------
-- Users
-- ---------------------------------------------------------------------------

-- RDR: the new User_ID, or 0 when a user with that e-mail (the login id) exists.
-- No password yet: SP_SaveSiteAllocations sets it.
CREATE OR REPLACE PROCEDURE SP_SaveEmpDetails(
  IN p_UserName    VARCHAR(150),
  IN p_EmailID     VARCHAR(150),
  IN p_MobilNo     VARCHAR(20),
  IN p_VerifyDov   VARCHAR(200),
  IN p_UserType    VARCHAR(20),
  IN p_BirthDate   DATETIME,
  IN p_Gender      VARCHAR(20),
  IN p_Address     VARCHAR(500),
  IN p_Description VARCHAR(500),
  IN p_CreatedBy   VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  DECLARE v_id INT DEFAULT 0;
  IF NOT EXISTS (SELECT 1 FROM Employee
                  WHERE Email_ID = TRIM(p_EmailID) OR UserLogInID = TRIM(p_EmailID)) THEN
    INSERT INTO Employee (User_Name, Email_ID, Mobil_No, VerifyDocument, User_Type, Birth_Date,
                          Gender, Address, Description, Status, CreatedBy)
    VALUES (p_UserName, TRIM(p_EmailID), p_MobilNo, p_VerifyDov, p_UserType,
            COALESCE(p_BirthDate, '1900-01-01'), p_Gender, p_Address, p_Description, 1, p_CreatedBy);
    SET v_id = LAST_INSERT_ID();
    INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
    VALUES ('Insert', p_CreatedBy, p_SSitename, p_Designation, NOW(3), v_id, CONCAT('User: ', p_UserName));
  END IF;
  SELECT v_id AS Result;
END //

-- All users, active and inactive.
CREATE OR REPLACE PROCEDURE SP_ViewEmpDetails()
BEGIN
  SELECT User_ID, User_Name, Mobil_No, Email_ID, VerifyDocument, Gender, Address, Description,
         User_Type, Birth_Date, Status
    FROM Employee
   ORDER BY User_ID;
END //

CREATE OR REPLACE PROCEDURE SP_GetTotalEmpCount()
BEGIN
  SELECT COUNT(*) AS TotalCount FROM Employee;
END //

CREATE OR REPLACE PROCEDURE SP_GetActiveEmpCount()
BEGIN
  SELECT COUNT(*) AS TotalCount FROM Employee WHERE Status = 1;
END //

CREATE OR REPLACE PROCEDURE SP_GetInActiveEmpCount()
BEGIN
  SELECT COUNT(*) AS TotalCount FROM Employee WHERE Status = 0;
END //

CREATE OR REPLACE PROCEDURE SP_GetEmpDetailsById(IN p_User_ID INT)
BEGIN
  SELECT User_ID, User_Name, Email_ID, Mobil_No, VerifyDocument, User_Type, Gender, Address,
         Description, Status, DATE_FORMAT(Birth_Date, '%m/%d/%Y') AS Birth_Date
    FROM Employee
   WHERE User_ID = p_User_ID;
END //

-- NQ<0. A login id already given follows the e-mail.
CREATE OR REPLACE PROCEDURE SP_UpdateEmpDetails(
  IN p_User_ID     INT,
  IN p_UserName    VARCHAR(150),
  IN p_EmailID     VARCHAR(150),
  IN p_Address     VARCHAR(500),
  IN p_Description VARCHAR(500),
  IN p_MobilNo     VARCHAR(20),
  IN p_VerifyDov   VARCHAR(200),
  IN p_UserType    VARCHAR(20),
  IN p_Gender      VARCHAR(20),
  IN p_BirthDate   DATETIME,
  IN p_status      VARCHAR(10),
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  UPDATE Employee
     SET User_Name      = p_UserName,
         Email_ID       = TRIM(p_EmailID),
         UserLogInID    = IF(UserLogInID IS NULL, NULL, TRIM(p_EmailID)),
         Address        = p_Address,
         Description    = p_Description,
         Mobil_No       = p_MobilNo,
         VerifyDocument = p_VerifyDov,
         User_Type      = p_UserType,
         Gender         = p_Gender,
         Birth_Date     = COALESCE(p_BirthDate, Birth_Date),
         Status         = COALESCE(UPPER(TRIM(p_status)) IN ('TRUE', '1'), Status),
         UpdatedBy      = p_updateby,
         UpdatedDate    = NOW(3)
   WHERE User_ID = p_User_ID;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Update', p_updateby, p_SSitename, p_Designation, NOW(3), p_User_ID, CONCAT('User: ', p_UserName));
END //

-- NQ<0. Soft delete: the user and his site and device allocations become inactive,
-- so he can no longer log in.
CREATE OR REPLACE PROCEDURE SP_DeleteEmpDetails(
  IN p_User_ID     INT,
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  UPDATE Employee SET Status = 0, UpdatedBy = p_updateby, UpdatedDate = NOW(3) WHERE User_ID = p_User_ID;
  UPDATE SiteAllocation SET Status = 0, UpdatedBy = p_updateby, UpdatedDate = NOW(3)
   WHERE User_ID = p_User_ID AND Status = 1;
  UPDATE DeviceAllocation SET Status = 0, UpdatedBy = p_updateby, UpdatedDate = NOW(3)
   WHERE User_ID = p_User_ID AND Status = 1;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  SELECT 'Delete', p_updateby, p_SSitename, p_Designation, NOW(3), p_User_ID, CONCAT('User: ', User_Name)
    FROM Employee WHERE User_ID = p_User_ID;
END //

-- The users actively allocated to the site.
CREATE OR REPLACE PROCEDURE SP_ViewEmpDetailsManager(IN p_SiteID INT)
BEGIN
  SELECT e.User_ID, e.User_Name, e.Mobil_No, e.Email_ID, e.VerifyDocument, e.Gender, e.Address,
         e.Description, e.User_Type, e.Birth_Date, e.Status, s.Site_Name
    FROM SiteAllocation sa
    JOIN Employee e ON e.User_ID = sa.User_ID
    JOIN Site s     ON s.Site_ID = sa.Site_ID
   WHERE sa.Site_ID = p_SiteID AND sa.Status = 1
   ORDER BY e.User_ID;
END //

CREATE OR REPLACE PROCEDURE SP_GetTotalCountBySiteID(IN p_SiteID INT)
BEGIN
  SELECT COUNT(*) AS TotalCount
    FROM SiteAllocation sa JOIN Employee e ON e.User_ID = sa.User_ID
   WHERE sa.Site_ID = p_SiteID AND sa.Status = 1;
END //

CREATE OR REPLACE PROCEDURE SP_GetActiveCountBySiteID(IN p_SiteID INT)
BEGIN
  SELECT COUNT(*) AS TotalCount
    FROM SiteAllocation sa JOIN Employee e ON e.User_ID = sa.User_ID
   WHERE sa.Site_ID = p_SiteID AND sa.Status = 1 AND e.Status = 1;
END //

CREATE OR REPLACE PROCEDURE SP_GetInActiveCountBySiteID(IN p_SiteID INT)
BEGIN
  SELECT COUNT(*) AS TotalCount
    FROM SiteAllocation sa JOIN Employee e ON e.User_ID = sa.User_ID
   WHERE sa.Site_ID = p_SiteID AND sa.Status = 1 AND e.Status = 0;
END //

-- ---------------------------------------------------------------------------
-- Site allocation
-- ---------------------------------------------------------------------------

-- Every allocation row (Status = the allocation's status) with its user and site.
CREATE OR REPLACE PROCEDURE SP_ViewAssignEmployee()
BEGIN
  SELECT e.User_ID, e.User_Name, e.Mobil_No, e.Email_ID, e.User_Type, sa.Site_ID, s.Site_Name, sa.Status
    FROM SiteAllocation sa
    JOIN Employee e ON e.User_ID = sa.User_ID
    JOIN Site s     ON s.Site_ID = sa.Site_ID
   ORDER BY e.User_ID, sa.ID;
END //

-- The allocation rows at the sites actively allocated to the user named @Username.
CREATE OR REPLACE PROCEDURE SP_ViewAssignEmployeeManager(IN p_Username VARCHAR(150))
BEGIN
  SELECT e.User_ID, e.User_Name, e.Mobil_No, e.Email_ID, e.User_Type, sa.Site_ID, s.Site_Name, sa.Status
    FROM SiteAllocation sa
    JOIN Employee e ON e.User_ID = sa.User_ID
    JOIN Site s     ON s.Site_ID = sa.Site_ID
   WHERE sa.Site_ID IN (SELECT m.Site_ID
                          FROM SiteAllocation m
                          JOIN Employee me ON me.User_ID = m.User_ID
                         WHERE me.User_Name = p_Username AND m.Status = 1)
   ORDER BY e.User_ID, sa.ID;
END //

CREATE OR REPLACE PROCEDURE SP_CheckAlreadyAssignSite(IN p_User_ID INT, IN p_Site_ID INT)
BEGIN
  SELECT ID, Status FROM SiteAllocation WHERE User_ID = p_User_ID AND Site_ID = p_Site_ID;
END //

-- NQ ignored, run twice per site: allocates the site (or re-activates the row) and
-- sets the user's login (his e-mail) and password. Only a new allocation is logged.
CREATE OR REPLACE PROCEDURE SP_SaveSiteAllocations(
  IN p_Password    VARCHAR(100),
  IN p_EmpUserID   INT,
  IN p_SiteID      INT,
  IN p_CreatedBy   VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM SiteAllocation
                  WHERE User_ID = p_EmpUserID AND Site_ID = p_SiteID AND Status = 1) THEN
    INSERT INTO SiteAllocation (User_ID, Site_ID, Status, CreatedBy)
    VALUES (p_EmpUserID, p_SiteID, 1, p_CreatedBy)
    ON DUPLICATE KEY UPDATE Status = 1, UpdatedBy = p_CreatedBy, UpdatedDate = NOW(3);
    INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
    SELECT 'Allocate', p_CreatedBy, p_SSitename, p_Designation, NOW(3), p_EmpUserID,
           CONCAT('User: ', e.User_Name, ' to site: ', s.Site_Name)
      FROM Employee e, Site s
     WHERE e.User_ID = p_EmpUserID AND s.Site_ID = p_SiteID;
  END IF;
  UPDATE Employee SET UserLogInID = Email_ID, Password = p_Password WHERE User_ID = p_EmpUserID;
END //

-- NQ>0: de-assigns the user from the site (@SiteID = 0: from all his sites), with his
-- device allocations there; reports the number of allocations ended.
CREATE OR REPLACE PROCEDURE SP_GetDeassignSite(
  IN p_Userid      INT,
  IN p_SiteID      INT,
  IN p_CreatedBy   VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
COMMENT 'NOCOUNT OFF'
BEGIN
  DECLARE v_count INT DEFAULT 0;
  UPDATE DeviceAllocation SET Status = 0, UpdatedBy = p_CreatedBy, UpdatedDate = NOW(3)
   WHERE User_ID = p_Userid AND (p_SiteID = 0 OR Site_ID = p_SiteID) AND Status = 1;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  SELECT 'DeAllocate', p_CreatedBy, p_SSitename, p_Designation, NOW(3), p_Userid,
         CONCAT('User: ', e.User_Name, ' from site: ', s.Site_Name)
    FROM SiteAllocation sa
    JOIN Employee e ON e.User_ID = sa.User_ID
    JOIN Site s     ON s.Site_ID = sa.Site_ID
   WHERE sa.User_ID = p_Userid AND (p_SiteID = 0 OR sa.Site_ID = p_SiteID) AND sa.Status = 1;
  UPDATE SiteAllocation SET Status = 0, UpdatedBy = p_CreatedBy, UpdatedDate = NOW(3)
   WHERE User_ID = p_Userid AND (p_SiteID = 0 OR Site_ID = p_SiteID) AND Status = 1;
END //

DELIMITER ;
