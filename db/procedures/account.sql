-- =============================================================================
-- Account jobs of UserLoginController: forgotten password (code by e-mail), reset
-- with the code, change password. Log-in and the mail account procedures are in
-- db/schema.sql. Conventions: see the header of db/schema.sql.
-- Forgot/reset work on Employee rows (HR users); change password also covers the
-- AdminLogin accounts, whose session e-mail and id come from that table.
-- =============================================================================
USE ParkingSystem;
SET SESSION sql_mode = 'STRICT_TRANS_TABLES,ERROR_FOR_DIVISION_BY_ZERO,NO_ENGINE_SUBSTITUTION';

DELIMITER //

-- FILL, row 0: the user the code is mailed to.
CREATE OR REPLACE PROCEDURE SP_ForgetPasswordHR(IN p_EmailID VARCHAR(150))
BEGIN
  SELECT User_Name, UserLogInID, User_Type
    FROM Employee
   WHERE UserLogInID = TRIM(p_EmailID);
END //

-- NQ-ignored: keeps the mailed code on the user row (nothing happens for an unknown e-mail).
CREATE OR REPLACE PROCEDURE SP_SaveCodeString(
  IN p_Codestring  VARCHAR(20),
  IN p_EmailID     VARCHAR(150),
  IN p_Designation VARCHAR(20),
  IN p_Username    VARCHAR(150)
)
BEGIN
  UPDATE Employee SET ResetPasswordCode = p_Codestring, UpdatedDate = NOW(3)
   WHERE UserLogInID = TRIM(p_EmailID);
END //

-- FILL, row 0: the stored code, compared with the typed one in C#.
CREATE OR REPLACE PROCEDURE SP_ViewCodeString(IN p_EmailID VARCHAR(150))
BEGIN
  SELECT User_ID, UserLogInID, ResetPasswordCode
    FROM Employee
   WHERE UserLogInID = TRIM(p_EmailID);
END //

-- NQ<0: the new password; the code is used up.
CREATE OR REPLACE PROCEDURE SP_SaveForgetPassword(
  IN p_EmailID  VARCHAR(150),
  IN p_UserID   INT,
  IN p_Password VARCHAR(100)
)
BEGIN
  UPDATE Employee SET Password = p_Password, ResetPasswordCode = NULL, UpdatedDate = NOW(3)
   WHERE User_ID = p_UserID AND UserLogInID = p_EmailID;
END //

-- FILL, row 0: the stored password of the signed-in user (employee first, then admin).
CREATE OR REPLACE PROCEDURE SP_ViewPassword(IN p_EmailID VARCHAR(150))
BEGIN
  SELECT Password, UserLogInID FROM Employee WHERE UserLogInID = TRIM(p_EmailID)
  UNION ALL
  SELECT Password, EmailID FROM AdminLogin WHERE EmailID = TRIM(p_EmailID)
  LIMIT 1;
END //

-- NQ<0: the old password is checked again in the WHERE clause.
CREATE OR REPLACE PROCEDURE SP_ChangePassword(
  IN p_EmailID     VARCHAR(150),
  IN p_UserID      INT,
  IN p_Password    VARCHAR(100),
  IN p_NewPassword VARCHAR(100)
)
BEGIN
  UPDATE Employee SET Password = p_NewPassword, UpdatedBy = User_Name, UpdatedDate = NOW(3)
   WHERE UserLogInID = p_EmailID AND User_ID = p_UserID AND Password = p_Password;
  IF ROW_COUNT() = 0 THEN
    UPDATE AdminLogin SET Password = p_NewPassword, UpdatedBy = UserName, UpdatedDate = NOW(3)
     WHERE EmailID = p_EmailID AND ID = p_UserID AND Password = p_Password;
  END IF;
END //

DELIMITER ;
