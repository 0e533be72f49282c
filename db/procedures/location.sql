-- =============================================================================
-- Location masters: State > District > City > Area (LocationController,
-- Models/LocationState.cs, Models/LocationDistrict.cs, Models/ParkingSystemModel.cs).
-- Conventions: see the header of db/schema.sql. The callers treat ExecuteNonQuery
-- = -1 as success, so the writes keep the default (no 'NOCOUNT OFF' comment).
-- Parents are given by name and resolved here; an unknown name or a duplicate name
-- raises an error, which the controller catches and logs. Deletes are hard deletes
-- and take the rows below the deleted one with them.
-- =============================================================================
USE ParkingSystem;
SET SESSION sql_mode = 'STRICT_TRANS_TABLES,ERROR_FOR_DIVISION_BY_ZERO,NO_ENGINE_SUBSTITUTION';

DELIMITER //

-- ---------------------------------------------------------------- States

CREATE OR REPLACE PROCEDURE SP_ViewState()
BEGIN
  SELECT State_ID, State_Name, Status FROM State ORDER BY State_Name;
END //

CREATE OR REPLACE PROCEDURE SP_BindState()
BEGIN
  SELECT State_ID, State_Name FROM State WHERE Status = 1 ORDER BY State_Name;
END //

CREATE OR REPLACE PROCEDURE SP_SaveStateDetails(
  IN p_State_Name  VARCHAR(150),
  IN p_CreatedBy   VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  INSERT INTO State (State_Name, Status, CreatedBy) VALUES (TRIM(p_State_Name), 1, p_CreatedBy);
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Insert', p_CreatedBy, p_SSitename, p_Designation, NOW(3), LAST_INSERT_ID(), CONCAT('State: ', TRIM(p_State_Name)));
END //

CREATE OR REPLACE PROCEDURE SP_UpdateState(
  IN p_State_ID    INT,
  IN p_State       VARCHAR(150),
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  UPDATE State SET State_Name = TRIM(p_State), UpdatedBy = p_updateby, UpdatedDate = NOW(3)
   WHERE State_ID = p_State_ID;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Update', p_updateby, p_SSitename, p_Designation, NOW(3), p_State_ID, CONCAT('State: ', TRIM(p_State)));
END //

CREATE OR REPLACE PROCEDURE SP_DeleteState(
  IN p_State_ID    INT,
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Delete', p_updateby, p_SSitename, p_Designation, NOW(3), p_State_ID,
          CONCAT('State: ', COALESCE((SELECT State_Name FROM State WHERE State_ID = p_State_ID), '')));
  DELETE s, d, c, a
    FROM State s
    LEFT JOIN District d ON d.State_ID = s.State_ID
    LEFT JOIN City c     ON c.Dist_ID  = d.Dist_ID
    LEFT JOIN Area a     ON a.City_ID  = c.City_ID
   WHERE s.State_ID = p_State_ID;
END //

-- ---------------------------------------------------------------- Districts

CREATE OR REPLACE PROCEDURE SP_ViewDistrict()
BEGIN
  SELECT d.Dist_ID, d.Dist_Name, s.State_Name, d.Status
    FROM District d JOIN State s ON s.State_ID = d.State_ID
   ORDER BY s.State_Name, d.Dist_Name;
END //

CREATE OR REPLACE PROCEDURE SP_ViewDistrictById(IN p_DistID INT)
BEGIN
  SELECT d.Dist_ID, d.Dist_Name, s.State_Name, d.Status
    FROM District d JOIN State s ON s.State_ID = d.State_ID
   WHERE d.Dist_ID = p_DistID;
END //

CREATE OR REPLACE PROCEDURE SP_BindDistrict()
BEGIN
  SELECT Dist_ID, Dist_Name FROM District WHERE Status = 1 ORDER BY Dist_Name;
END //

CREATE OR REPLACE PROCEDURE SP_BindDistrictByState(IN p_State VARCHAR(150))
BEGIN
  SELECT d.Dist_ID, d.Dist_Name
    FROM District d JOIN State s ON s.State_ID = d.State_ID
   WHERE s.State_Name = TRIM(p_State) AND d.Status = 1
   ORDER BY d.Dist_Name;
END //

CREATE OR REPLACE PROCEDURE SP_SaveDistrict(
  IN p_District_Name VARCHAR(150),
  IN p_State_Name    VARCHAR(150),
  IN p_CreatedBy     VARCHAR(150),
  IN p_SSitename     VARCHAR(150),
  IN p_Designation   VARCHAR(20)
)
BEGIN
  DECLARE v_State_ID INT DEFAULT (SELECT State_ID FROM State WHERE State_Name = TRIM(p_State_Name));
  IF v_State_ID IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Unknown state';
  END IF;
  INSERT INTO District (Dist_Name, State_ID, Status, CreatedBy)
  VALUES (TRIM(p_District_Name), v_State_ID, 1, p_CreatedBy);
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Insert', p_CreatedBy, p_SSitename, p_Designation, NOW(3), LAST_INSERT_ID(), CONCAT('District: ', TRIM(p_District_Name)));
END //

CREATE OR REPLACE PROCEDURE SP_UpdateDistrict(
  IN p_District_ID INT,
  IN p_District    VARCHAR(150),
  IN p_State       VARCHAR(150),
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  DECLARE v_State_ID INT DEFAULT (SELECT State_ID FROM State WHERE State_Name = TRIM(p_State));
  IF v_State_ID IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Unknown state';
  END IF;
  UPDATE District SET Dist_Name = TRIM(p_District), State_ID = v_State_ID, UpdatedBy = p_updateby, UpdatedDate = NOW(3)
   WHERE Dist_ID = p_District_ID;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Update', p_updateby, p_SSitename, p_Designation, NOW(3), p_District_ID, CONCAT('District: ', TRIM(p_District)));
END //

CREATE OR REPLACE PROCEDURE SP_DeleteDistrict(
  IN p_District_ID INT,
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Delete', p_updateby, p_SSitename, p_Designation, NOW(3), p_District_ID,
          CONCAT('District: ', COALESCE((SELECT Dist_Name FROM District WHERE Dist_ID = p_District_ID), '')));
  DELETE d, c, a
    FROM District d
    LEFT JOIN City c ON c.Dist_ID = d.Dist_ID
    LEFT JOIN Area a ON a.City_ID = c.City_ID
   WHERE d.Dist_ID = p_District_ID;
END //

-- ---------------------------------------------------------------- Cities

CREATE OR REPLACE PROCEDURE SP_ViewCity()
BEGIN
  SELECT c.City_ID, c.City_Name, d.Dist_Name AS DistrictName, c.Status
    FROM City c JOIN District d ON d.Dist_ID = c.Dist_ID
   ORDER BY d.Dist_Name, c.City_Name;
END //

CREATE OR REPLACE PROCEDURE SP_ViewCityById(IN p_CityID INT)
BEGIN
  SELECT c.City_ID, c.City_Name, d.Dist_Name AS DistrictName, c.Status
    FROM City c JOIN District d ON d.Dist_ID = c.Dist_ID
   WHERE c.City_ID = p_CityID;
END //

CREATE OR REPLACE PROCEDURE SP_BindCity()
BEGIN
  SELECT City_ID, City_Name FROM City WHERE Status = 1 ORDER BY City_Name;
END //

CREATE OR REPLACE PROCEDURE SP_BindCityByDistrict(IN p_District VARCHAR(150))
BEGIN
  SELECT c.City_ID, c.City_Name
    FROM City c JOIN District d ON d.Dist_ID = c.Dist_ID
   WHERE d.Dist_Name = TRIM(p_District) AND c.Status = 1
   ORDER BY c.City_Name;
END //

-- A district name can occur in two states; the city goes to the first such district.
CREATE OR REPLACE PROCEDURE SP_SaveCity(
  IN p_City_Name     VARCHAR(150),
  IN p_District_Name VARCHAR(150),
  IN p_CreatedBy     VARCHAR(150),
  IN p_SSitename     VARCHAR(150),
  IN p_Designation   VARCHAR(20)
)
BEGIN
  DECLARE v_Dist_ID INT DEFAULT (SELECT MIN(Dist_ID) FROM District WHERE Dist_Name = TRIM(p_District_Name));
  IF v_Dist_ID IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Unknown district';
  END IF;
  INSERT INTO City (City_Name, Dist_ID, Status, CreatedBy) VALUES (TRIM(p_City_Name), v_Dist_ID, 1, p_CreatedBy);
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Insert', p_CreatedBy, p_SSitename, p_Designation, NOW(3), LAST_INSERT_ID(), CONCAT('City: ', TRIM(p_City_Name)));
END //

CREATE OR REPLACE PROCEDURE SP_UpdateCity(
  IN p_City_ID     INT,
  IN p_City        VARCHAR(150),
  IN p_District    VARCHAR(150),
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  DECLARE v_Dist_ID INT DEFAULT (SELECT MIN(Dist_ID) FROM District WHERE Dist_Name = TRIM(p_District));
  IF v_Dist_ID IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Unknown district';
  END IF;
  UPDATE City SET City_Name = TRIM(p_City), Dist_ID = v_Dist_ID, UpdatedBy = p_updateby, UpdatedDate = NOW(3)
   WHERE City_ID = p_City_ID;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Update', p_updateby, p_SSitename, p_Designation, NOW(3), p_City_ID, CONCAT('City: ', TRIM(p_City)));
END //

CREATE OR REPLACE PROCEDURE SP_DeleteCity(
  IN p_City_ID     INT,
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Delete', p_updateby, p_SSitename, p_Designation, NOW(3), p_City_ID,
          CONCAT('City: ', COALESCE((SELECT City_Name FROM City WHERE City_ID = p_City_ID), '')));
  DELETE c, a
    FROM City c
    LEFT JOIN Area a ON a.City_ID = c.City_ID
   WHERE c.City_ID = p_City_ID;
END //

-- ---------------------------------------------------------------- Areas

CREATE OR REPLACE PROCEDURE SP_ViewArea()
BEGIN
  SELECT a.AreaID, a.AreaName, c.City_Name AS CityName, d.Dist_Name AS DistrictName,
         s.State_Name AS StateName, a.Status
    FROM Area a
    JOIN City c     ON c.City_ID  = a.City_ID
    JOIN District d ON d.Dist_ID  = c.Dist_ID
    JOIN State s    ON s.State_ID = d.State_ID
   ORDER BY s.State_Name, d.Dist_Name, c.City_Name, a.AreaName;
END //

CREATE OR REPLACE PROCEDURE SP_ViewAreaByID(IN p_AreaID INT)
BEGIN
  SELECT a.AreaID, a.AreaName, c.City_Name AS CityName, d.Dist_Name AS DistrictName,
         s.State_Name AS StateName, a.Status
    FROM Area a
    JOIN City c     ON c.City_ID  = a.City_ID
    JOIN District d ON d.Dist_ID  = c.Dist_ID
    JOIN State s    ON s.State_ID = d.State_ID
   WHERE a.AreaID = p_AreaID;
END //

-- The city is the one of that name in the named district of the named state.
CREATE OR REPLACE PROCEDURE SP_SaveArea(
  IN p_AreaName      VARCHAR(150),
  IN p_City_Name     VARCHAR(150),
  IN p_District_Name VARCHAR(150),
  IN p_State_Name    VARCHAR(150),
  IN p_CreatedBy     VARCHAR(150),
  IN p_SSitename     VARCHAR(150),
  IN p_Designation   VARCHAR(20)
)
BEGIN
  DECLARE v_City_ID INT DEFAULT (
    SELECT MIN(c.City_ID)
      FROM City c
      JOIN District d ON d.Dist_ID  = c.Dist_ID
      JOIN State s    ON s.State_ID = d.State_ID
     WHERE c.City_Name = TRIM(p_City_Name) AND d.Dist_Name = TRIM(p_District_Name) AND s.State_Name = TRIM(p_State_Name));
  IF v_City_ID IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Unknown state/district/city';
  END IF;
  INSERT INTO Area (AreaName, City_ID, Status, CreatedBy) VALUES (TRIM(p_AreaName), v_City_ID, 1, p_CreatedBy);
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Insert', p_CreatedBy, p_SSitename, p_Designation, NOW(3), LAST_INSERT_ID(), CONCAT('Area: ', TRIM(p_AreaName)));
END //

CREATE OR REPLACE PROCEDURE SP_UpdateArea(
  IN p_AreaID      INT,
  IN p_Area        VARCHAR(150),
  IN p_City        VARCHAR(150),
  IN p_District    VARCHAR(150),
  IN p_State       VARCHAR(150),
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  DECLARE v_City_ID INT DEFAULT (
    SELECT MIN(c.City_ID)
      FROM City c
      JOIN District d ON d.Dist_ID  = c.Dist_ID
      JOIN State s    ON s.State_ID = d.State_ID
     WHERE c.City_Name = TRIM(p_City) AND d.Dist_Name = TRIM(p_District) AND s.State_Name = TRIM(p_State));
  IF v_City_ID IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Unknown state/district/city';
  END IF;
  UPDATE Area SET AreaName = TRIM(p_Area), City_ID = v_City_ID, UpdatedBy = p_updateby, UpdatedDate = NOW(3)
   WHERE AreaID = p_AreaID;
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Update', p_updateby, p_SSitename, p_Designation, NOW(3), p_AreaID, CONCAT('Area: ', TRIM(p_Area)));
END //

CREATE OR REPLACE PROCEDURE SP_DeleteArea(
  IN p_AreaID      INT,
  IN p_updateby    VARCHAR(150),
  IN p_SSitename   VARCHAR(150),
  IN p_Designation VARCHAR(20)
)
BEGIN
  INSERT INTO ActivityLog (ActivityType, UserName, SiteName, UserType, ActivityDate, ActivityID, ActivityForName)
  VALUES ('Delete', p_updateby, p_SSitename, p_Designation, NOW(3), p_AreaID,
          CONCAT('Area: ', COALESCE((SELECT AreaName FROM Area WHERE AreaID = p_AreaID), '')));
  DELETE FROM Area WHERE AreaID = p_AreaID;
END //

DELIMITER ;
