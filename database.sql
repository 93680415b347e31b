-- The Generic Import page's database; loading this file starts it afresh.
DROP DATABASE IF EXISTS genericimport;
CREATE DATABASE genericimport;
CREATE USER IF NOT EXISTS 'genericimport'@'localhost' IDENTIFIED BY 'genericimport';
GRANT ALL ON genericimport.* TO 'genericimport'@'localhost';
USE genericimport;

-- Upper case: the import compares the file's upper-cased extension with FileTypeName.
CREATE TABLE FileType (FileTypeID INT PRIMARY KEY, FileTypeName VARCHAR(10));
INSERT INTO FileType VALUES (1, 'XLS'), (2, 'XLSX');

-- StartRow is 1-based.
CREATE TABLE ImportDefinition (ImportID INT AUTO_INCREMENT PRIMARY KEY, FileTypeID INT, Name VARCHAR(50), SheetName VARCHAR(50),
    StartRow INT, EndRow INT, ColumnCount INT, ProcedureName VARCHAR(64));
INSERT INTO ImportDefinition VALUES (1, 1, 'Customers', 'Customers', 2, NULL, 3, 'ImportCustomers'),
    (2, 2, 'Customers', 'Customers', 2, NULL, 3, 'ImportCustomers');

CREATE TABLE GlobalSettings (CompanyID INT, SettingKey VARCHAR(50), SettingValue VARCHAR(50), PRIMARY KEY (CompanyID, SettingKey));
INSERT INTO GlobalSettings VALUES (0, 'GS_DEBUGSTATE', '0');
CREATE FUNCTION GetGlobalSettingsValue(Company INT, SettingName VARCHAR(50)) RETURNS VARCHAR(50) READS SQL DATA
    RETURN (SELECT SettingValue FROM GlobalSettings WHERE CompanyID = Company AND SettingKey = SettingName);

CREATE TABLE Customers (CompanyID INT, Code VARCHAR(20), Name VARCHAR(100), City VARCHAR(50), PRIMARY KEY (CompanyID, Code));

-- The text at XPath; ExtractValue leaves the entities that DataSet.GetXml writes.
CREATE FUNCTION XmlValue(XmlFile LONGTEXT, XPath VARCHAR(200)) RETURNS LONGTEXT DETERMINISTIC
    RETURN REPLACE(REPLACE(REPLACE(ExtractValue(XmlFile, XPath), '&lt;', '<'), '&gt;', '>'), '&amp;', '&');

-- A customer per XmlStream element (Col0 code, Col1 name, Col2 city); returns the rows inserted.
-- A code that the company has already fails the import.
DELIMITER //
CREATE PROCEDURE ImportCustomers(Companyid INT, SegmentID SMALLINT, UserID SMALLINT, XmlFile LONGTEXT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DROP TEMPORARY TABLE IF EXISTS Imported;
    CREATE TEMPORARY TABLE Imported (Code VARCHAR(20), Name VARCHAR(100), City VARCHAR(50));
    WHILE i <= ExtractValue(XmlFile, 'count(/NewDataSet/XmlStream)') DO
        INSERT INTO Imported VALUES (XmlValue(XmlFile, CONCAT('/NewDataSet/XmlStream[', i, ']/Col0')),
            XmlValue(XmlFile, CONCAT('/NewDataSet/XmlStream[', i, ']/Col1')), XmlValue(XmlFile, CONCAT('/NewDataSet/XmlStream[', i, ']/Col2')));
        SET i = i + 1;
    END WHILE;
    INSERT INTO Customers SELECT Companyid, Code, Name, City FROM Imported;
    SELECT * FROM Imported;
END //
DELIMITER ;
