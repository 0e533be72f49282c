-- =============================================================================
-- Devices, device allocation, inventory, distribution and scrap
-- (DeviceController, InventoryController, the device-allocation actions of
-- EmployeeController, SiteAllocationDeAllocation.DeviceAllocation in Models/AdminClass.cs).
-- Conventions: see the header of db/schema.sql. Sites arrive by name on writes and
-- are looked up here. Deletes are hard deletes.
--
-- Stock: for every inventory item Instock + OnField + Trash = Quantity = Total, where
-- OnField is the sum of its Distribution.ProductQuantity rows. The writes that move
-- stock (distribute, take back, scrap) recompute these figures from the rows instead
-- of storing the caller's arithmetic, and SP_GetTotalQuantityByInventory reports
-- what has left the stock (on field + scrapped), so the controller's check
-- "requested > Quantity - SUMProductQunty" is a check against what is in stock.
-- =============================================================================
USE ParkingSystem;
SET SESSION sql_mode = 'STRICT_TRANS_TABLES,ERROR_FOR_DIVISION_BY_ZERO,NO_ENGINE_SUBSTITUTION';

DELIMITER //

-- ------------------------------------------------------------------ Devices

CREATE OR REPLACE PROCEDURE SP_SaveDeviceDetails(
  IN p_DeviceName       VARCHAR(150),
  IN p_ModelName        VARCHAR(150),
  IN p_SerialNumber     VARCHAR(100),
  IN p_UnidentifyNumber VARCHAR(100),
  IN p_CompanyName      VARCHAR(150),
  IN p_SiteName         VARCHAR(150),
  IN p_Description      VARCHAR(500),
  IN p_DeviceIEMI       VARCHAR(50),
  IN p_MobileNumber     VARCHAR(20),
  IN p_SIM1             VARCHAR(30),
  IN p_CreatedBy        VARCHAR(150),
  IN p_SSitename        VARCHAR(150),
  IN p_Designation      VARCHAR(20)
)
BEGIN
  DECLARE v_id INT DEFAULT 0;
  IF NOT EXISTS (SELECT 1 FROM Device
                  WHERE IMEINumber = p_DeviceIEMI
                     OR SerialNumber = p_SerialNumber
                     OR (COALESCE(p_UnidentifyNumber, '') <> '' AND UniqueIdentificationNo = p_UnidentifyNumber)) THEN
    INSERT INTO Device (DeviceName, ModelName, SerialNumber, UniqueIdentificationNo, Companyname, Site_ID,
                        Description, IMEINumber, MobileNumber, Sim1Number, Status, CreatedBy)
    VALUES (p_DeviceName, p_ModelName, p_SerialNumber, p_UnidentifyNumber, p_CompanyName,
            (SELECT Site_ID FROM Site WHERE Site_Name = p_SiteName),
            p_Description, p_DeviceIEMI, p_MobileNumber, p_SIM1, 1, p_CreatedBy);
    SET v_id = LAST_INSERT_ID();
    INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
    VALUES ('Insert', p_CreatedBy, p_SSitename, p_Designation, NOW(3), v_id, CONCAT('Device: ', p_DeviceName, ' ', p_DeviceIEMI));
  END IF;
  SELECT v_id AS Result;
END //

CREATE OR REPLACE PROCEDURE SP_ViewDeviceDetails()
BEGIN
  SELECT d.DeviceID, d.DeviceName, s.Site_Name AS SiteName, d.IMEINumber, d.SerialNumber, d.ModelName,
         d.UniqueIdentificationNo, d.Companyname, d.MobileNumber, d.Sim1Number, d.Description, d.Status
    FROM Device d LEFT JOIN Site s ON s.Site_ID = d.Site_ID
   ORDER BY d.DeviceID DESC;
END //

CREATE OR REPLACE PROCEDURE SP_ViewDeviceDetailsByManager(IN p_SiteID INT)
BEGIN
  SELECT d.DeviceID, d.DeviceName, s.Site_Name AS SiteName, d.IMEINumber, d.SerialNumber, d.ModelName,
         d.UniqueIdentificationNo, d.Companyname, d.MobileNumber, d.Sim1Number, d.Description, d.Status
    FROM Device d JOIN Site s ON s.Site_ID = d.Site_ID
   WHERE d.Site_ID = p_SiteID
   ORDER BY d.DeviceID DESC;
END //

CREATE OR REPLACE PROCEDURE SP_GetDeviceDetailsByID(IN p_DeviceId INT)
BEGIN
  SELECT d.DeviceID, s.Site_Name AS SiteName, d.IMEINumber, d.Description, d.DeviceName, d.SerialNumber,
         d.UniqueIdentificationNo, d.ModelName, d.Companyname, d.MobileNumber, d.Sim1Number, d.Status
    FROM Device d LEFT JOIN Site s ON s.Site_ID = d.Site_ID
   WHERE d.DeviceID = p_DeviceId;
END //

CREATE OR REPLACE PROCEDURE SP_UpdateDeviceDetails(
  IN p_Device_ID        INT,
  IN p_SiteName         VARCHAR(150),
  IN p_DeviceName       VARCHAR(150),
  IN p_ModelName        VARCHAR(150),
  IN p_SerialNumber     VARCHAR(100),
  IN p_UnidentifyNumber VARCHAR(100),
  IN p_CompanyName      VARCHAR(150),
  IN p_DeviceIEMI       VARCHAR(50),
  IN p_MobileNumber     VARCHAR(20),
  IN p_SIM1             VARCHAR(30),
  IN p_Description      VARCHAR(500),
  IN p_status           BOOLEAN,
  IN p_updateby         VARCHAR(150),
  IN p_SSitename        VARCHAR(150),
  IN p_Designation      VARCHAR(20)
)
BEGIN
  UPDATE Device
     SET Site_ID = (SELECT Site_ID FROM Site WHERE Site_Name = p_SiteName),
         DeviceName = p_DeviceName, ModelName = p_ModelName, SerialNumber = p_SerialNumber,
         UniqueIdentificationNo = p_UnidentifyNumber, Companyname = p_CompanyName, IMEINumber = p_DeviceIEMI,
         MobileNumber = p_MobileNumber, Sim1Number = p_SIM1, Description = p_Description,
         Status = COALESCE(p_status, Status), UpdatedBy = p_updateby, UpdatedDate = NOW(3)
   WHERE DeviceID = p_Device_ID;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Update', p_updateby, p_SSitename, p_Designation, NOW(3), p_Device_ID, CONCAT('Device: ', p_DeviceName, ' ', p_DeviceIEMI));
END //

-- The device goes with its allocation history.
CREATE OR REPLACE PROCEDURE SP_DeleteDeviceDetails(
  IN p_DeviceID    INT,
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  DECLARE v_name VARCHAR(210);
  DECLARE EXIT HANDLER FOR SQLEXCEPTION BEGIN ROLLBACK; RESIGNAL; END;
  SET v_name = (SELECT CONCAT(DeviceName, ' ', IMEINumber) FROM Device WHERE DeviceID = p_DeviceID);
  START TRANSACTION;
  DELETE FROM DeviceAllocation WHERE DeviceID = p_DeviceID;
  DELETE FROM Device WHERE DeviceID = p_DeviceID;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Delete', p_updateby, p_SSitename, p_Designation, NOW(3), p_DeviceID, CONCAT('Device: ', COALESCE(v_name, '')));
  COMMIT;
END //

CREATE OR REPLACE PROCEDURE SP_GetTotalDevCount()
BEGIN
  DECLARE v INT;
  SELECT COUNT(*) INTO v FROM Device;
  SELECT v AS TotalCount;
END //

CREATE OR REPLACE PROCEDURE SP_GetActiveDeviceCount()
BEGIN
  DECLARE v INT;
  SELECT COUNT(*) INTO v FROM Device WHERE Status = 1;
  SELECT v AS TotalCount;
END //

CREATE OR REPLACE PROCEDURE SP_GetInActiveDevCount()
BEGIN
  DECLARE v INT;
  SELECT COUNT(*) INTO v FROM Device WHERE Status = 0;
  SELECT v AS TotalCount;
END //

CREATE OR REPLACE PROCEDURE SP_GetTotalDevCountManger(IN p_SiteId INT)
BEGIN
  DECLARE v INT;
  SELECT COUNT(*) INTO v FROM Device WHERE Site_ID = p_SiteId;
  SELECT v AS TotalCount;
END //

CREATE OR REPLACE PROCEDURE SP_GetActiveTotalDevCountManger(IN p_SiteID INT)
BEGIN
  DECLARE v INT;
  SELECT COUNT(*) INTO v FROM Device WHERE Site_ID = p_SiteID AND Status = 1;
  SELECT v AS TotalCount;
END //

CREATE OR REPLACE PROCEDURE SP_GetInActiveTotalDevCountManger(IN p_SiteID INT)
BEGIN
  DECLARE v INT;
  SELECT COUNT(*) INTO v FROM Device WHERE Site_ID = p_SiteID AND Status = 0;
  SELECT v AS TotalCount;
END //

-- The operator's active device at the site (Device/ViewDevice for an Operator, Customer/AddCustomer).
CREATE OR REPLACE PROCEDURE SP_ViewAllocationToUSER(IN p_SiteID INT, IN p_UserID INT)
BEGIN
  SELECT d.DeviceID, d.DeviceName, d.IMEINumber, d.SerialNumber, d.UniqueIdentificationNo, d.ModelName,
         d.Companyname, d.MobileNumber, s.Site_Name AS SiteName, s.SiteType AS SiteTypename
    FROM DeviceAllocation a
    JOIN Device d ON d.DeviceID = a.DeviceID
    JOIN Site s   ON s.Site_ID = a.Site_ID
   WHERE a.User_ID = p_UserID AND a.Site_ID = p_SiteID AND a.Status = 1
   ORDER BY a.ID DESC
   LIMIT 1;
END //

CREATE OR REPLACE PROCEDURE SP_ViewAllocationUserInfo(IN p_SiteID INT, IN p_UserID INT)
BEGIN
  SELECT e.User_Name, e.Email_ID, e.Mobil_No, e.User_Type, e.Address AS UserAddress,
         s.Site_Name, s.SiteType AS SiteTypename, s.Address AS SiteAddress
    FROM Employee e
    JOIN Site s ON s.Site_ID = p_SiteID
   WHERE e.User_ID = p_UserID;
END //

-- ------------------------------------------------------- Device allocation

-- Users that can be given a device: active ones (all, or those allocated to a site).
CREATE OR REPLACE PROCEDURE SP_ViewEmpDetailsByStatus()
BEGIN
  SELECT User_ID, User_Name, Mobil_No, Email_ID, User_Type, Status
    FROM Employee
   WHERE Status = 1
   ORDER BY User_ID DESC;
END //

CREATE OR REPLACE PROCEDURE SP_ViewEmpDetailsByStatusManager(IN p_SiteID INT)
BEGIN
  SELECT e.User_ID, e.User_Name, e.Mobil_No, e.Email_ID, e.User_Type, e.Status
    FROM Employee e
    JOIN SiteAllocation sa ON sa.User_ID = e.User_ID AND sa.Site_ID = p_SiteID AND sa.Status = 1
   WHERE e.Status = 1
   ORDER BY e.User_ID DESC;
END //

-- Active devices of the named site that nobody holds.
CREATE OR REPLACE PROCEDURE SP_GetDeviceDetailsBySiteID(IN p_SiteName VARCHAR(150))
BEGIN
  SELECT d.DeviceID, d.IMEINumber AS DeviceNumber
    FROM Device d
    JOIN Site s ON s.Site_ID = d.Site_ID
   WHERE s.Site_Name = p_SiteName AND d.Status = 1
     AND NOT EXISTS (SELECT 1 FROM DeviceAllocation a WHERE a.DeviceID = d.DeviceID AND a.Status = 1)
   ORDER BY d.DeviceName, d.DeviceID;
END //

-- The user's allocations at the site, an active one first (the caller reads row 0's Status).
CREATE OR REPLACE PROCEDURE SP_CheckAlreadyAssignDevice(IN p_User_ID INT, IN p_Site_ID INT)
BEGIN
  SELECT Status
    FROM DeviceAllocation
   WHERE User_ID = p_User_ID AND Site_ID = p_Site_ID
   ORDER BY Status DESC, ID DESC;
END //

CREATE OR REPLACE PROCEDURE SP_AssignDeviceToEmp(
  IN p_Device_ID   INT,
  IN p_SiteID      INT,
  IN p_UserID      INT,
  IN p_CreatedBy   VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  INSERT INTO DeviceAllocation (User_ID, Site_ID, DeviceID, Status, CreatedBy)
  VALUES (p_UserID, p_SiteID, p_Device_ID, 1, p_CreatedBy);
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Allocate', p_CreatedBy, p_SSitename, p_Designation, NOW(3), LAST_INSERT_ID(),
          CONCAT('Device ', p_Device_ID, ' to user ', p_UserID, ' at site ', p_SiteID));
END //

-- NQ>0: the caller needs the row count of the UPDATE, which is the last statement.
CREATE OR REPLACE PROCEDURE SP_GetDeassignDevice(
  IN p_Userid      INT,
  IN p_SiteID      INT,
  IN p_DeviceID    INT,
  IN p_CreatedBy   VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
COMMENT 'NOCOUNT OFF'
BEGIN
  DECLARE v_id INT;
  SET v_id = (SELECT MAX(ID) FROM DeviceAllocation
               WHERE User_ID = p_Userid AND Site_ID = p_SiteID AND DeviceID = p_DeviceID AND Status = 1);
  IF v_id IS NOT NULL THEN
    INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
    VALUES ('DeAllocate', p_CreatedBy, p_SSitename, p_Designation, NOW(3), v_id,
            CONCAT('Device ', p_DeviceID, ' from user ', p_Userid, ' at site ', p_SiteID));
  END IF;
  UPDATE DeviceAllocation
     SET Status = 0, UpdatedBy = p_CreatedBy, UpdatedDate = NOW(3)
   WHERE User_ID = p_Userid AND Site_ID = p_SiteID AND DeviceID = p_DeviceID AND Status = 1;
END //

CREATE OR REPLACE PROCEDURE SP_ViewAllocationSiteDeviceUser()
BEGIN
  SELECT e.User_ID, e.User_Name, e.Mobil_No, e.Email_ID, e.User_Type, a.Site_ID AS SiteId, s.Site_Name AS SiteName,
         a.DeviceID, d.DeviceName, d.IMEINumber, a.Status
    FROM DeviceAllocation a
    JOIN Employee e ON e.User_ID = a.User_ID
    JOIN Site s     ON s.Site_ID = a.Site_ID
    JOIN Device d   ON d.DeviceID = a.DeviceID
   ORDER BY a.Status DESC, a.ID DESC;
END //

CREATE OR REPLACE PROCEDURE SP_ViewAllocationSiteDeviceUserManager(IN p_SiteID INT)
BEGIN
  SELECT e.User_ID, e.User_Name, e.Mobil_No, e.Email_ID, e.User_Type, a.Site_ID AS SiteId, s.Site_Name AS SiteName,
         a.DeviceID, d.DeviceName, d.IMEINumber, a.Status
    FROM DeviceAllocation a
    JOIN Employee e ON e.User_ID = a.User_ID
    JOIN Site s     ON s.Site_ID = a.Site_ID
    JOIN Device d   ON d.DeviceID = a.DeviceID
   WHERE a.Site_ID = p_SiteID
   ORDER BY a.Status DESC, a.ID DESC;
END //

-- Allocation counts, over the same rows the allocation lists show.
CREATE OR REPLACE PROCEDURE SP_AllocatedTotalCountActive1()
BEGIN
  DECLARE v INT;
  SELECT COUNT(*) INTO v FROM DeviceAllocation a
    JOIN Employee e ON e.User_ID = a.User_ID JOIN Site s ON s.Site_ID = a.Site_ID JOIN Device d ON d.DeviceID = a.DeviceID
   WHERE a.Status = 1;
  SELECT v AS UserTotalCount;
END //

CREATE OR REPLACE PROCEDURE SP_AllocatedTotalCountInActive1()
BEGIN
  DECLARE v INT;
  SELECT COUNT(*) INTO v FROM DeviceAllocation a
    JOIN Employee e ON e.User_ID = a.User_ID JOIN Site s ON s.Site_ID = a.Site_ID JOIN Device d ON d.DeviceID = a.DeviceID
   WHERE a.Status = 0;
  SELECT v AS UserTotalCount;
END //

CREATE OR REPLACE PROCEDURE SP_AllocatedTotalCountActive(IN p_SiteID INT)
BEGIN
  DECLARE v INT;
  SELECT COUNT(*) INTO v FROM DeviceAllocation a
    JOIN Employee e ON e.User_ID = a.User_ID JOIN Site s ON s.Site_ID = a.Site_ID JOIN Device d ON d.DeviceID = a.DeviceID
   WHERE a.Site_ID = p_SiteID AND a.Status = 1;
  SELECT v AS UserTotalCount;
END //

CREATE OR REPLACE PROCEDURE SP_AllocatedTotalCountInactive(IN p_SiteID INT)
BEGIN
  DECLARE v INT;
  SELECT COUNT(*) INTO v FROM DeviceAllocation a
    JOIN Employee e ON e.User_ID = a.User_ID JOIN Site s ON s.Site_ID = a.Site_ID JOIN Device d ON d.DeviceID = a.DeviceID
   WHERE a.Site_ID = p_SiteID AND a.Status = 0;
  SELECT v AS UserTotalCount;
END //

-- ---------------------------------------------------------------- Inventory

CREATE OR REPLACE PROCEDURE SP_SaveInventoryDetails(
  IN p_ProductName VARCHAR(150),
  IN p_ModelName   VARCHAR(150),
  IN p_CompanyName VARCHAR(150),
  IN p_Quantity    INT,
  IN p_Description VARCHAR(500),
  IN p_CreatedBy   VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  DECLARE v_id INT DEFAULT 0;
  IF NOT EXISTS (SELECT 1 FROM Inventory WHERE ProductName = p_ProductName) THEN
    INSERT INTO Inventory (ProductName, ModelName, CompanyName, Quantity, Instock, OnField, Trash, Total,
                           Description, Status, CreatedBy)
    VALUES (p_ProductName, p_ModelName, p_CompanyName, p_Quantity, p_Quantity, 0, 0, p_Quantity,
            p_Description, 1, p_CreatedBy);
    SET v_id = LAST_INSERT_ID();
    INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
    VALUES ('Insert', p_CreatedBy, p_SSitename, p_Designation, NOW(3), v_id, CONCAT('Inventory: ', p_ProductName));
  END IF;
  SELECT v_id AS Result;
END //

CREATE OR REPLACE PROCEDURE SP_ViewInventoryDetails()
BEGIN
  SELECT ID, ProductName, ModelName, CompanyName, Quantity, Instock, OnField, Trash, Total, Description, CreateDate, Status
    FROM Inventory
   ORDER BY ID DESC;
END //

-- The items distributed to the site, with the item's figures.
CREATE OR REPLACE PROCEDURE SP_ViewInventoryDetailsManager(IN p_SiteID INT)
BEGIN
  SELECT i.ID, i.ProductName, i.ModelName, i.CompanyName, i.Quantity, i.Instock, i.OnField, i.Trash, i.Total,
         i.Description, i.CreateDate, s.Site_Name AS SiteName, i.Status
    FROM Distribution d
    JOIN Inventory i ON i.ID = d.InvestID
    JOIN Site s      ON s.Site_ID = d.Site_ID
   WHERE d.Site_ID = p_SiteID
   ORDER BY i.ID DESC;
END //

CREATE OR REPLACE PROCEDURE SP_GetInventoryDetailsBYID(IN p_ID INT)
BEGIN
  SELECT ID, ProductName, ModelName, CompanyName, Quantity, Instock, OnField, Trash, Total, Description, Status
    FROM Inventory
   WHERE ID = p_ID;
END //

CREATE OR REPLACE PROCEDURE SP_UpdateInventoryDetails(
  IN p_Invent_ID   INT,
  IN p_ProductName VARCHAR(150),
  IN p_ModelName   VARCHAR(150),
  IN p_CompanyName VARCHAR(150),
  IN p_Quantity    INT,
  IN p_Description VARCHAR(500),
  IN p_status      BOOLEAN,
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  UPDATE Inventory
     SET ProductName = p_ProductName, ModelName = p_ModelName, CompanyName = p_CompanyName,
         Quantity = p_Quantity, Instock = p_Quantity - OnField - Trash, Total = p_Quantity,
         Description = p_Description, Status = COALESCE(p_status, Status),
         UpdatedBy = p_updateby, UpdatedDate = NOW(3)
   WHERE ID = p_Invent_ID;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Update', p_updateby, p_SSitename, p_Designation, NOW(3), p_Invent_ID, CONCAT('Inventory: ', p_ProductName));
END //

-- The item goes with its distribution rows.
CREATE OR REPLACE PROCEDURE SP_DeleteInventoryDetails(
  IN p_Inve_ID     INT,
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  DECLARE v_name VARCHAR(150);
  DECLARE EXIT HANDLER FOR SQLEXCEPTION BEGIN ROLLBACK; RESIGNAL; END;
  SET v_name = (SELECT ProductName FROM Inventory WHERE ID = p_Inve_ID);
  START TRANSACTION;
  DELETE FROM Distribution WHERE InvestID = p_Inve_ID;
  DELETE FROM Inventory WHERE ID = p_Inve_ID;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Delete', p_updateby, p_SSitename, p_Designation, NOW(3), p_Inve_ID, CONCAT('Inventory: ', COALESCE(v_name, '')));
  COMMIT;
END //

-- ------------------------------------------------------------- Distribution

-- What has left the stock of the item: on field at the sites plus scrapped (always one row).
CREATE OR REPLACE PROCEDURE SP_GetTotalQuantityByInventory(IN p_ID INT)
BEGIN
  DECLARE v INT;
  SET v = COALESCE((SELECT SUM(ProductQuantity) FROM Distribution WHERE InvestID = p_ID), 0)
        + COALESCE((SELECT Trash FROM Inventory WHERE ID = p_ID), 0);
  SELECT v AS SUMProductQunty;
END //

-- On field of the item at the named site (always one row).
CREATE OR REPLACE PROCEDURE SP_GetSiteTotalByName(IN p_InvID INT, IN p_Sitename VARCHAR(150))
BEGIN
  DECLARE v INT;
  SELECT COALESCE(SUM(d.ProductQuantity), 0) INTO v
    FROM Distribution d JOIN Site s ON s.Site_ID = d.Site_ID
   WHERE d.InvestID = p_InvID AND s.Site_Name = p_Sitename;
  SELECT v AS SiteSum;
END //

-- On field of the named item at the named site (always one row).
CREATE OR REPLACE PROCEDURE SP_GetTotalQuantityByDistribute(IN p_Sitename VARCHAR(150), IN p_Invname VARCHAR(150))
BEGIN
  DECLARE v INT;
  SELECT COALESCE(SUM(d.ProductQuantity), 0) INTO v
    FROM Distribution d
    JOIN Site s      ON s.Site_ID = d.Site_ID
    JOIN Inventory i ON i.ID = d.InvestID
   WHERE s.Site_Name = p_Sitename AND i.ProductName = p_Invname;
  SELECT v AS SUMProductQunty;
END //

-- Sets the site's quantity of the item to @ProductQuantity (the caller adds the
-- site's earlier quantity): 1 when the row is new, 0 when it was updated.
CREATE OR REPLACE PROCEDURE SP_SaveDistibutionDetails1(
  IN p_InvenID         INT,
  IN p_SiteName        VARCHAR(150),
  IN p_ProductQuantity INT,
  IN p_Createby        VARCHAR(150),
  IN p_Total           INT,
  IN p_Instock         INT,
  IN p_OnField         INT,
  IN p_SSitename       VARCHAR(150),
  IN p_Designation     VARCHAR(20)
)
BEGIN
  DECLARE v_site INT;
  DECLARE v_result INT DEFAULT 0;
  DECLARE v_onfield INT;
  DECLARE EXIT HANDLER FOR SQLEXCEPTION BEGIN ROLLBACK; RESIGNAL; END;
  SET v_site = (SELECT Site_ID FROM Site WHERE Site_Name = p_SiteName);
  IF v_site IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Unknown site';
  END IF;
  START TRANSACTION;
  IF EXISTS (SELECT 1 FROM Distribution WHERE InvestID = p_InvenID AND Site_ID = v_site) THEN
    UPDATE Distribution SET ProductQuantity = p_ProductQuantity, UpdatedBy = p_Createby, UpdatedDate = NOW(3)
     WHERE InvestID = p_InvenID AND Site_ID = v_site;
  ELSE
    INSERT INTO Distribution (InvestID, Site_ID, ProductQuantity, Trash, Status, CreatedBy)
    VALUES (p_InvenID, v_site, p_ProductQuantity, 0, 1, p_Createby);
    SET v_result = 1;
  END IF;
  SET v_onfield = (SELECT COALESCE(SUM(ProductQuantity), 0) FROM Distribution WHERE InvestID = p_InvenID);
  UPDATE Inventory
     SET OnField = v_onfield, Instock = Quantity - v_onfield - Trash, Total = Quantity,
         UpdatedBy = p_Createby, UpdatedDate = NOW(3)
   WHERE ID = p_InvenID;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Distribute', p_Createby, p_SSitename, p_Designation, NOW(3), p_InvenID,
          CONCAT('Inventory ', p_InvenID, ' to ', p_SiteName, ': ', p_ProductQuantity));
  COMMIT;
  SELECT v_result AS Result;
END //

CREATE OR REPLACE PROCEDURE SP_GetDistributionByInventID(IN p_InventoryID INT)
BEGIN
  SELECT d.ID, i.ProductName, i.CompanyName, i.ModelName, s.Site_Name AS SiteName, d.ProductQuantity
    FROM Distribution d
    JOIN Inventory i ON i.ID = d.InvestID
    JOIN Site s      ON s.Site_ID = d.Site_ID
   WHERE d.InvestID = p_InventoryID
   ORDER BY d.ID;
END //

CREATE OR REPLACE PROCEDURE SP_ViewDistributionDetails()
BEGIN
  SELECT d.ID, s.Site_Name AS SiteName, i.ProductName, i.ModelName, i.CompanyName, d.ProductQuantity, d.Trash,
         d.Description, d.CreateDate, d.Status
    FROM Distribution d
    JOIN Inventory i ON i.ID = d.InvestID
    JOIN Site s      ON s.Site_ID = d.Site_ID
   ORDER BY d.ID DESC;
END //

CREATE OR REPLACE PROCEDURE SP_ViewDistributionDetailsManger(IN p_SiteID INT)
BEGIN
  SELECT d.ID, s.Site_Name AS SiteName, i.ProductName, i.ModelName, i.CompanyName, d.ProductQuantity, d.Trash,
         d.Description, d.CreateDate, d.Status
    FROM Distribution d
    JOIN Inventory i ON i.ID = d.InvestID
    JOIN Site s      ON s.Site_ID = d.Site_ID
   WHERE d.Site_ID = p_SiteID
   ORDER BY d.ID DESC;
END //

CREATE OR REPLACE PROCEDURE SP_GetDistributionByID(IN p_ID INT)
BEGIN
  SELECT d.ID, d.InvestID, i.ProductName, i.ModelName, i.CompanyName, i.Quantity, i.Instock, i.OnField, i.Total, i.Trash
    FROM Distribution d JOIN Inventory i ON i.ID = d.InvestID
   WHERE d.ID = p_ID;
END //

-- Takes a distribution back into stock.
CREATE OR REPLACE PROCEDURE SP_DeleteDistribute(
  IN p_ID          INT,
  IN p_Sitename    VARCHAR(150),
  IN p_Invname     VARCHAR(150),
  IN p_Instock     INT,
  IN p_OnField     INT,
  IN p_Total       INT,
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  DECLARE v_inv INT;
  DECLARE v_onfield INT;
  DECLARE EXIT HANDLER FOR SQLEXCEPTION BEGIN ROLLBACK; RESIGNAL; END;
  SET v_inv = (SELECT InvestID FROM Distribution WHERE ID = p_ID);
  START TRANSACTION;
  DELETE FROM Distribution WHERE ID = p_ID;
  SET v_onfield = (SELECT COALESCE(SUM(ProductQuantity), 0) FROM Distribution WHERE InvestID = v_inv);
  UPDATE Inventory
     SET OnField = v_onfield, Instock = Quantity - v_onfield - Trash, Total = Quantity,
         UpdatedBy = p_updateby, UpdatedDate = NOW(3)
   WHERE ID = v_inv;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Delete', p_updateby, p_SSitename, p_Designation, NOW(3), p_ID,
          CONCAT('Distribution of ', COALESCE(p_Invname, ''), ' to ', COALESCE(p_Sitename, '')));
  COMMIT;
END //

-- ---------------------------------------------------------------------- Scrap

-- The distribution row with its item's figures, to fill the scrap form.
CREATE OR REPLACE PROCEDURE SP_GetDistributionScrap(IN p_ID INT, IN p_SiteName VARCHAR(150), IN p_InvName VARCHAR(150))
BEGIN
  SELECT d.ID, d.InvestID, i.ProductName, i.ModelName, i.CompanyName, i.Quantity, i.Instock,
         d.Site_ID AS SITEID, s.Site_Name AS SiteName, i.OnField, i.Total, i.Trash
    FROM Distribution d
    JOIN Inventory i ON i.ID = d.InvestID
    JOIN Site s      ON s.Site_ID = d.Site_ID
   WHERE d.ID = p_ID;
END //

-- Active devices of the named site, for the scrap form.
CREATE OR REPLACE PROCEDURE SP_DeviceDetailsBySiteName(IN p_SiteName VARCHAR(150))
BEGIN
  SELECT d.DeviceID, d.IMEINumber AS DeviceNumber, d.DeviceName
    FROM Device d JOIN Site s ON s.Site_ID = d.Site_ID
   WHERE s.Site_Name = p_SiteName AND d.Status = 1
   ORDER BY d.DeviceName, d.DeviceID;
END //

-- Scraps @ScrapCount of the item at the site with the chosen device (@DeviceName
-- carries the DeviceID the form posts): the site's quantity goes down, the item's
-- Trash goes up, the device becomes inactive. 1 = scrapped; 0 = that device was
-- scrapped before (only the reason is updated).
CREATE OR REPLACE PROCEDURE SP_AddScrapDevice(
  IN p_SiteName      VARCHAR(150),
  IN p_InventoryName VARCHAR(150),
  IN p_ScrapCount    INT,
  IN p_DeviceName    VARCHAR(150),
  IN p_Total         INT,
  IN p_OnField       INT,
  IN p_Instock       INT,
  IN p_ProductCount  INT,
  IN p_Reason        VARCHAR(500),
  IN p_Createby      VARCHAR(150),
  IN p_SSitename     VARCHAR(150),
  IN p_Designation   VARCHAR(20)
)
BEGIN
  DECLARE v_site INT;
  DECLARE v_inv INT;
  DECLARE v_onfield INT;
  DECLARE v_scrap INT;
  DECLARE v_result INT DEFAULT 1;
  DECLARE EXIT HANDLER FOR SQLEXCEPTION BEGIN ROLLBACK; RESIGNAL; END;
  SET v_site = (SELECT Site_ID FROM Site WHERE Site_Name = p_SiteName);
  SET v_inv = (SELECT ID FROM Inventory WHERE ProductName = p_InventoryName);
  SET v_scrap = (SELECT MAX(ID) FROM Scrap WHERE Site_ID = v_site AND DeviceName = p_DeviceName);
  START TRANSACTION;
  IF v_scrap IS NOT NULL THEN
    UPDATE Scrap SET Reason = p_Reason, UpdatedBy = p_Createby, UpdatedDate = NOW(3) WHERE ID = v_scrap;
    SET v_result = 0;
  ELSE
    INSERT INTO Scrap (InvestID, ProductName, Site_ID, DeviceName, ScrapCount, Reason, CreatedBy)
    VALUES (v_inv, p_InventoryName, v_site, p_DeviceName, p_ScrapCount, p_Reason, p_Createby);
    SET v_scrap = LAST_INSERT_ID();
    UPDATE Distribution
       SET ProductQuantity = ProductQuantity - p_ScrapCount, Trash = Trash + p_ScrapCount,
           UpdatedBy = p_Createby, UpdatedDate = NOW(3)
     WHERE InvestID = v_inv AND Site_ID = v_site;
    SET v_onfield = (SELECT COALESCE(SUM(ProductQuantity), 0) FROM Distribution WHERE InvestID = v_inv);
    UPDATE Inventory
       SET Trash = Trash + p_ScrapCount, OnField = v_onfield, Instock = Quantity - v_onfield - Trash, Total = Quantity,
           UpdatedBy = p_Createby, UpdatedDate = NOW(3)
     WHERE ID = v_inv;
    UPDATE Device SET Status = 0, UpdatedBy = p_Createby, UpdatedDate = NOW(3)
     WHERE CAST(DeviceID AS CHAR) = p_DeviceName AND Site_ID = v_site;
  END IF;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Scrap', p_Createby, p_SSitename, p_Designation, NOW(3), v_scrap,
          CONCAT('Device ', p_DeviceName, ' of ', p_InventoryName, ' at ', p_SiteName));
  COMMIT;
  SELECT v_result AS Result;
END //

DELIMITER ;
