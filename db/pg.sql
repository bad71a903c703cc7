-- Tables, procedures and seed of the payment gateway's OTAC page, on MariaDB (loaded by start.sh).
CREATE DATABASE IF NOT EXISTS pg;
USE pg;
CREATE USER IF NOT EXISTS 'pg'@'127.0.0.1' IDENTIFIED BY 'pg';
GRANT ALL ON pg.* TO 'pg'@'127.0.0.1';

CREATE OR REPLACE TABLE tblBankMaster (sBankId VARCHAR(10) PRIMARY KEY, sBankName VARCHAR(50), sBankURL VARCHAR(200),
    sUserName VARCHAR(50), sPassword VARCHAR(200), bActive BIT NOT NULL DEFAULT 1);
CREATE TABLE IF NOT EXISTS tblOTACDetails (sUserID VARCHAR(50), sGroupId VARCHAR(50), nFailureAttempts INT NOT NULL,
    sTxnRefNo VARCHAR(20) NOT NULL, PRIMARY KEY (sUserID, sGroupId));
CREATE TABLE IF NOT EXISTS tblUniqueID (nID BIGINT AUTO_INCREMENT PRIMARY KEY);

DELIMITER //
CREATE OR REPLACE PROCEDURE stp_GetActiveBankDetails(IN p_sBankId VARCHAR(10))
    SELECT sBankId, sBankName, sBankURL FROM tblBankMaster WHERE sBankId = p_sBankId AND bActive = 1//
CREATE OR REPLACE PROCEDURE stp_GetUniqueID(IN p_nLength INT)
BEGIN
    INSERT INTO tblUniqueID VALUES ();
    SELECT LPAD(LAST_INSERT_ID(), p_nLength, '0');
END//
DELIMITER ;

-- The bank's URL and user are the stand-in's (stubs/web.config); the password is encrypted with ENCRYPTION_KEY (src/web.config).
INSERT INTO tblBankMaster VALUES ('ING', 'ING', 'http://127.0.0.1:8081/OTACService.asmx', 'pgotac', 'xTur5yHhBfIBGPkxsz+o9k+vZLEn/OE9sKIPCdbpyJw=', 1);
