-- VisualizationServices database for MariaDB 10.11: the tables and one stored procedure for each
-- name that the DAL (010) calls. Parameter names and directions are those of the DAL's
-- SqlParameters (without '@'); result columns come in the order the DAL's readers read them.
-- GUIDs are CHAR(36). Re-runnable: mysql < VisualizationServices.sql

CREATE DATABASE IF NOT EXISTS VisualizationServices CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
USE VisualizationServices;

-- Profiles (add-only: the latest row of a user is the user's profile)
CREATE TABLE IF NOT EXISTS UserProfile (
    UserProfileID CHAR(36) NOT NULL PRIMARY KEY,
    UserProfileSeq INT NOT NULL AUTO_INCREMENT UNIQUE,
    UserProfileUserID VARCHAR(32) NOT NULL,
    UserProfileValue LONGTEXT NULL,
    UserProfileInsertedOn DATETIME NOT NULL,
    INDEX (UserProfileUserID)
) ENGINE=InnoDB;

-- Hanging protocols, their criteria, their users and each user's most recently used protocol
CREATE TABLE IF NOT EXISTS Protocol (
    ProtocolID CHAR(36) NOT NULL PRIMARY KEY,
    ProtocolSOPInstanceUID VARCHAR(64) NULL,
    ProtocolName VARCHAR(100) NULL,
    ProtocolDescription VARCHAR(500) NULL,
    ProtocolXmlData LONGTEXT NULL,
    ProtocolLevel VARCHAR(20) NULL,
    ProtocolCreatedBy VARCHAR(50) NULL,
    ProtocolInsertedOn DATETIME NOT NULL,
    ProtocolLastUpdatedOn DATETIME NOT NULL,
    INDEX (ProtocolSOPInstanceUID)
) ENGINE=InnoDB;

CREATE TABLE IF NOT EXISTS ProtocolCriterion (
    ProtocolID CHAR(36) NOT NULL,
    CriterionLValue VARCHAR(255) NOT NULL,
    CriterionOperator VARCHAR(10) NOT NULL,
    CriterionRValue VARCHAR(2000) NOT NULL,
    INDEX (ProtocolID)
) ENGINE=InnoDB;

CREATE TABLE IF NOT EXISTS ProtocolUser (
    UserName VARCHAR(50) NOT NULL,
    ProtocolID CHAR(36) NOT NULL,
    PRIMARY KEY (UserName, ProtocolID)
) ENGINE=InnoDB;

CREATE TABLE IF NOT EXISTS ProtocolMRU (
    UserName VARCHAR(50) NOT NULL PRIMARY KEY,
    ProtocolID CHAR(36) NOT NULL,
    UsedOn DATETIME NOT NULL
) ENGINE=InnoDB;

-- Key images: patient, study, series, image
CREATE TABLE IF NOT EXISTS KIPatient (
    PatientID CHAR(36) NOT NULL PRIMARY KEY,
    PatientPatientID VARCHAR(64) NULL,
    InsertedOn DATETIME NOT NULL,
    LastUpdatedOn DATETIME NOT NULL
) ENGINE=InnoDB;

CREATE TABLE IF NOT EXISTS KIStudy (
    StudyID CHAR(36) NOT NULL PRIMARY KEY,
    StudyOwnerStudyUID VARCHAR(64) NOT NULL,
    FK_PatientID CHAR(36) NULL,
    InsertedOn DATETIME NOT NULL,
    LastUpdatedOn DATETIME NOT NULL,
    INDEX (StudyOwnerStudyUID)
) ENGINE=InnoDB;

CREATE TABLE IF NOT EXISTS KISeries (
    SeriesID CHAR(36) NOT NULL PRIMARY KEY,
    FK_StudyID CHAR(36) NULL,
    SeriesName VARCHAR(200) NOT NULL,
    SeriesUserID VARCHAR(32) NOT NULL,
    InsertedOn DATETIME NOT NULL,
    LastUpdatedOn DATETIME NOT NULL,
    INDEX (FK_StudyID)
) ENGINE=InnoDB;

CREATE TABLE IF NOT EXISTS KIImage (
    ImageID CHAR(36) NOT NULL PRIMARY KEY,
    FK_SeriesID CHAR(36) NULL,
    ImageRefStudyUID VARCHAR(64) NOT NULL,
    ImageRefSeriesUID VARCHAR(64) NOT NULL,
    ImageRefSOPUID VARCHAR(64) NOT NULL,
    ImageRefClassUID VARCHAR(64) NOT NULL,
    ImageSequence INT NOT NULL,
    ImagePresentationState LONGTEXT NULL,
    InsertedOn DATETIME NOT NULL,
    LastUpdatedOn DATETIME NOT NULL,
    INDEX (FK_SeriesID)
) ENGINE=InnoDB;

DELIMITER $$

-- ---------------------------------------------------------------------------------------------
-- Profiles
-- ---------------------------------------------------------------------------------------------
CREATE OR REPLACE PROCEDURE PR_GetUserProfileByUserID(IN UserID VARCHAR(32))
BEGIN
    SELECT p.UserProfileID, p.UserProfileUserID, p.UserProfileValue, p.UserProfileInsertedOn
    FROM UserProfile p WHERE p.UserProfileUserID = UserID
    ORDER BY p.UserProfileSeq DESC LIMIT 1;
END$$

CREATE OR REPLACE PROCEDURE PR_GetLastUpdatedDateByUserID(IN UserID VARCHAR(32))
BEGIN
    SELECT p.UserProfileID, p.UserProfileUserID,
           DATE_FORMAT(p.UserProfileInsertedOn, '%Y-%m-%d %H:%i:%s') AS UserProfileLastUpdatedOn
    FROM UserProfile p WHERE p.UserProfileUserID = UserID
    ORDER BY p.UserProfileSeq DESC LIMIT 1;
END$$

CREATE OR REPLACE PROCEDURE PR_InsertUserProfile(OUT UserProfileID CHAR(36),
    IN UserProfileUserID VARCHAR(32), IN UserProfileValue LONGTEXT)
BEGIN
    SET UserProfileID = UUID();
    INSERT INTO UserProfile (UserProfileID, UserProfileUserID, UserProfileValue, UserProfileInsertedOn)
    VALUES (UserProfileID, UserProfileUserID, UserProfileValue, NOW());
END$$

-- ---------------------------------------------------------------------------------------------
-- Hanging protocols
-- ---------------------------------------------------------------------------------------------

-- Splits a criteria string "L!op!R##L!op!R..." into the session's temporary table CriteriaSplit.
CREATE OR REPLACE PROCEDURE HP_SplitCriteria(IN Criteria VARCHAR(2000))
BEGIN
    DECLARE rest VARCHAR(2000) DEFAULT Criteria;
    DECLARE item VARCHAR(2000);
    CREATE OR REPLACE TEMPORARY TABLE CriteriaSplit (
        LValue VARCHAR(255), Operator VARCHAR(10), RValue VARCHAR(2000));
    WHILE rest IS NOT NULL AND rest <> '' DO
        SET item = SUBSTRING_INDEX(rest, '##', 1);
        SET rest = IF(CHAR_LENGTH(item) = CHAR_LENGTH(rest), NULL, SUBSTRING(rest, CHAR_LENGTH(item) + 3));
        INSERT INTO CriteriaSplit VALUES (SUBSTRING_INDEX(item, '!', 1),
            SUBSTRING_INDEX(SUBSTRING_INDEX(item, '!', 2), '!', -1),
            SUBSTRING(item, CHAR_LENGTH(SUBSTRING_INDEX(item, '!', 2)) + 2));
    END WHILE;
END$$

-- Whether "LeftValue Operator RightValue" holds; numbers compare as numbers, all else as text.
CREATE OR REPLACE FUNCTION HP_CriterionHolds(LeftValue VARCHAR(2000), Operator VARCHAR(10),
    RightValue VARCHAR(2000)) RETURNS TINYINT(1) DETERMINISTIC
BEGIN
    DECLARE c INT DEFAULT IF(LeftValue REGEXP '^-?[0-9]+(\\.[0-9]+)?$' AND RightValue REGEXP '^-?[0-9]+(\\.[0-9]+)?$',
        SIGN(CAST(LeftValue AS DECIMAL(38,10)) - CAST(RightValue AS DECIMAL(38,10))), STRCMP(LeftValue, RightValue));
    RETURN CASE Operator
        WHEN '=' THEN c = 0 WHEN '<>' THEN c <> 0
        WHEN '<' THEN c < 0 WHEN '>' THEN c > 0
        WHEN '<=' THEN c <= 0 WHEN '>=' THEN c >= 0
        WHEN 'CONTAINS' THEN LOCATE(RightValue, LeftValue) > 0
        ELSE 0 END;
END$$

CREATE OR REPLACE PROCEDURE UpdateProtocolCriteria(IN ProtocolID CHAR(36), IN Criteria VARCHAR(2000))
BEGIN
    CALL HP_SplitCriteria(Criteria);
    DELETE FROM ProtocolCriterion WHERE ProtocolCriterion.ProtocolID = ProtocolID;
    INSERT INTO ProtocolCriterion (ProtocolID, CriterionLValue, CriterionOperator, CriterionRValue)
    SELECT ProtocolID, s.LValue, s.Operator, s.RValue FROM CriteriaSplit s;
END$$

CREATE OR REPLACE PROCEDURE HP_GetProtocolsByRules(IN rules VARCHAR(1024), IN userName VARCHAR(50),
    IN associatedProtocolsOnly TINYINT(1))
BEGIN
    CALL HP_SplitCriteria(rules);
    SELECT p.ProtocolID, p.ProtocolSOPInstanceUID, p.ProtocolName, p.ProtocolDescription, p.ProtocolXmlData,
           p.ProtocolLevel, p.ProtocolCreatedBy, p.ProtocolInsertedOn, p.ProtocolLastUpdatedOn
    FROM Protocol p
    WHERE NOT EXISTS (SELECT 1 FROM CriteriaSplit r WHERE NOT EXISTS (
              SELECT 1 FROM ProtocolCriterion c
              WHERE c.ProtocolID = p.ProtocolID AND c.CriterionLValue = r.LValue
                AND HP_CriterionHolds(c.CriterionRValue, r.Operator, r.RValue)))
      AND (IFNULL(associatedProtocolsOnly, 0) = 0 OR EXISTS (
              SELECT 1 FROM ProtocolUser u WHERE u.ProtocolID = p.ProtocolID AND u.UserName = userName))
    ORDER BY p.ProtocolName, p.ProtocolInsertedOn;
END$$

CREATE OR REPLACE PROCEDURE HP_GetProtocolsByIDs(IN protocolIDs VARCHAR(1024))
BEGIN
    SELECT p.ProtocolID, p.ProtocolSOPInstanceUID, p.ProtocolName, p.ProtocolDescription, p.ProtocolXmlData,
           p.ProtocolLevel, p.ProtocolCreatedBy, p.ProtocolInsertedOn, p.ProtocolLastUpdatedOn
    FROM Protocol p WHERE FIND_IN_SET(p.ProtocolID, REPLACE(protocolIDs, ' ', '')) > 0
    ORDER BY p.ProtocolName, p.ProtocolInsertedOn;
END$$

CREATE OR REPLACE PROCEDURE HP_GetProtocolsBySOPInstanceUIDs(IN SOPUIDs VARCHAR(1024))
BEGIN
    SELECT p.ProtocolID, p.ProtocolSOPInstanceUID, p.ProtocolName, p.ProtocolDescription, p.ProtocolXmlData,
           p.ProtocolLevel, p.ProtocolCreatedBy, p.ProtocolInsertedOn, p.ProtocolLastUpdatedOn
    FROM Protocol p WHERE FIND_IN_SET(p.ProtocolSOPInstanceUID, REPLACE(SOPUIDs, ' ', '')) > 0
    ORDER BY p.ProtocolName, p.ProtocolInsertedOn;
END$$

CREATE OR REPLACE PROCEDURE HP_GetProtocolIDsAssocWithUserName(IN UserName VARCHAR(50))
BEGIN
    SELECT u.ProtocolID FROM ProtocolUser u WHERE u.UserName = UserName;
END$$

CREATE OR REPLACE PROCEDURE HP_AssociateUserWithProtocol(IN UserName VARCHAR(50), IN ProtocolID CHAR(36))
BEGIN
    INSERT IGNORE INTO ProtocolUser (UserName, ProtocolID) VALUES (UserName, ProtocolID);
END$$

CREATE OR REPLACE PROCEDURE HP_DissociateUserFromProtocol(IN UserName VARCHAR(50), IN ProtocolID CHAR(36))
BEGIN
    DELETE FROM ProtocolUser WHERE ProtocolUser.UserName = UserName AND ProtocolUser.ProtocolID = ProtocolID;
END$$

CREATE OR REPLACE PROCEDURE HP_UpdateMRUProtocolByUser(IN UserName VARCHAR(50), IN ProtocolID CHAR(36))
BEGIN
    REPLACE INTO ProtocolMRU (UserName, ProtocolID, UsedOn) VALUES (UserName, ProtocolID, NOW());
END$$

CREATE OR REPLACE PROCEDURE HP_InsertProtocol(INOUT ProtocolID CHAR(36), IN ProtocolSOPInstanceUID VARCHAR(64),
    IN ProtocolName VARCHAR(100), IN ProtocolDescription VARCHAR(500), IN ProtocolLevel VARCHAR(20),
    IN Criteria VARCHAR(2000), IN CreatedBy VARCHAR(50), IN ProtocolXmlData LONGTEXT,
    OUT ProtocolInsertedOn DATETIME, OUT ProtocolLastUpdatedOn DATETIME)
BEGIN
    SET ProtocolID = IFNULL(ProtocolID, UUID()), ProtocolInsertedOn = NOW(), ProtocolLastUpdatedOn = ProtocolInsertedOn;
    INSERT INTO Protocol (ProtocolID, ProtocolSOPInstanceUID, ProtocolName, ProtocolDescription, ProtocolXmlData,
        ProtocolLevel, ProtocolCreatedBy, ProtocolInsertedOn, ProtocolLastUpdatedOn)
    VALUES (ProtocolID, ProtocolSOPInstanceUID, ProtocolName, ProtocolDescription, ProtocolXmlData,
        ProtocolLevel, CreatedBy, ProtocolInsertedOn, ProtocolLastUpdatedOn);
    CALL UpdateProtocolCriteria(ProtocolID, Criteria);
END$$

CREATE OR REPLACE PROCEDURE HP_UpdateProtocol(IN ProtocolID CHAR(36), IN SOPInstanceUID VARCHAR(64),
    IN Name VARCHAR(100), IN Description VARCHAR(500), IN Level VARCHAR(20), IN CreatedBy VARCHAR(50),
    IN XmlData LONGTEXT, IN Criteria VARCHAR(2000), OUT LastUpdatedOn DATETIME)
BEGIN
    SET LastUpdatedOn = NOW();
    UPDATE Protocol p SET p.ProtocolSOPInstanceUID = SOPInstanceUID, p.ProtocolName = Name,
        p.ProtocolDescription = Description, p.ProtocolLevel = Level, p.ProtocolCreatedBy = CreatedBy,
        p.ProtocolXmlData = XmlData, p.ProtocolLastUpdatedOn = LastUpdatedOn
    WHERE p.ProtocolID = ProtocolID;
    CALL UpdateProtocolCriteria(ProtocolID, Criteria);
END$$

CREATE OR REPLACE PROCEDURE HP_DeleteProtocol(IN ProtocolID CHAR(36))
BEGIN
    DELETE FROM ProtocolCriterion WHERE ProtocolCriterion.ProtocolID = ProtocolID;
    DELETE FROM ProtocolUser WHERE ProtocolUser.ProtocolID = ProtocolID;
    DELETE FROM ProtocolMRU WHERE ProtocolMRU.ProtocolID = ProtocolID;
    DELETE FROM Protocol WHERE Protocol.ProtocolID = ProtocolID;
END$$

-- ---------------------------------------------------------------------------------------------
-- Key images
-- ---------------------------------------------------------------------------------------------
CREATE OR REPLACE PROCEDURE KI_InsertPatient(IN PatientPatientID VARCHAR(64), OUT PatientID CHAR(36),
    OUT InsertedOn DATETIME, OUT LastUpdatedOn DATETIME)
BEGIN
    SET PatientID = UUID(), InsertedOn = NOW(), LastUpdatedOn = InsertedOn;
    INSERT INTO KIPatient (PatientID, PatientPatientID, InsertedOn, LastUpdatedOn)
    VALUES (PatientID, PatientPatientID, InsertedOn, LastUpdatedOn);
END$$

CREATE OR REPLACE PROCEDURE KI_GetStudyByOwnerStudyUID(IN OwnerStudyUID VARCHAR(64))
BEGIN
    SELECT s.StudyID, s.StudyOwnerStudyUID, s.FK_PatientID, s.InsertedOn, s.LastUpdatedOn
    FROM KIStudy s WHERE s.StudyOwnerStudyUID = OwnerStudyUID ORDER BY s.InsertedOn;
END$$

-- The DAL inserts every study that is not marked deleted or modified, so a study whose owner
-- study UID is already stored keeps its row: its ID and dates are returned.
CREATE OR REPLACE PROCEDURE KI_InsertStudy(IN StudyOwnerStudyUID VARCHAR(64), IN FK_PatientID CHAR(36),
    OUT StudyID CHAR(36), OUT InsertedOn DATETIME, OUT LastUpdatedOn DATETIME)
BEGIN
    SELECT s.StudyID, s.InsertedOn, s.LastUpdatedOn INTO StudyID, InsertedOn, LastUpdatedOn
    FROM KIStudy s WHERE s.StudyOwnerStudyUID = StudyOwnerStudyUID ORDER BY s.InsertedOn LIMIT 1;
    IF StudyID IS NULL THEN
        SET StudyID = UUID(), InsertedOn = NOW(), LastUpdatedOn = InsertedOn;
        INSERT INTO KIStudy (StudyID, StudyOwnerStudyUID, FK_PatientID, InsertedOn, LastUpdatedOn)
        VALUES (StudyID, StudyOwnerStudyUID, FK_PatientID, InsertedOn, LastUpdatedOn);
    END IF;
END$$

CREATE OR REPLACE PROCEDURE KI_DeleteStudy(IN StudyID CHAR(36))
BEGIN
    DELETE i FROM KIImage i JOIN KISeries s ON s.SeriesID = i.FK_SeriesID WHERE s.FK_StudyID = StudyID;
    DELETE FROM KISeries WHERE KISeries.FK_StudyID = StudyID;
    DELETE FROM KIStudy WHERE KIStudy.StudyID = StudyID;
END$$

CREATE OR REPLACE PROCEDURE KI_GetSeriesByStudyID(IN StudyID CHAR(36))
BEGIN
    SELECT s.SeriesID, s.FK_StudyID, s.SeriesName, s.SeriesUserID, s.InsertedOn, s.LastUpdatedOn
    FROM KISeries s WHERE s.FK_StudyID = StudyID ORDER BY s.InsertedOn, s.SeriesName;
END$$

-- A NULL StudyID or UserID does not filter.
CREATE OR REPLACE PROCEDURE KI_GetKISeriesByStudyID(IN StudyID CHAR(36), IN UserID VARCHAR(32))
BEGIN
    SELECT s.SeriesID, s.FK_StudyID, s.SeriesName, s.SeriesUserID, s.InsertedOn, s.LastUpdatedOn
    FROM KISeries s
    WHERE (StudyID IS NULL OR s.FK_StudyID = StudyID) AND (UserID IS NULL OR s.SeriesUserID = UserID)
    ORDER BY s.InsertedOn, s.SeriesName;
END$$

CREATE OR REPLACE PROCEDURE KI_InsertSeries(OUT SeriesID CHAR(36), IN FK_StudyID CHAR(36),
    IN SeriesName VARCHAR(200), IN SeriesUserID VARCHAR(32), OUT InsertedOn DATETIME, OUT LastUpdatedOn DATETIME)
BEGIN
    SET SeriesID = UUID(), InsertedOn = NOW(), LastUpdatedOn = InsertedOn;
    INSERT INTO KISeries (SeriesID, FK_StudyID, SeriesName, SeriesUserID, InsertedOn, LastUpdatedOn)
    VALUES (SeriesID, FK_StudyID, SeriesName, SeriesUserID, InsertedOn, LastUpdatedOn);
END$$

CREATE OR REPLACE PROCEDURE KI_UpdateSeries(IN SeriesID CHAR(36), IN SeriesName VARCHAR(200),
    IN SeriesUserID VARCHAR(32), OUT LastUpdatedOn DATETIME)
BEGIN
    SET LastUpdatedOn = NOW();
    UPDATE KISeries s SET s.SeriesName = SeriesName, s.SeriesUserID = SeriesUserID, s.LastUpdatedOn = LastUpdatedOn
    WHERE s.SeriesID = SeriesID;
END$$

CREATE OR REPLACE PROCEDURE KI_DeleteSeries(IN SeriesID CHAR(36))
BEGIN
    DELETE FROM KIImage WHERE KIImage.FK_SeriesID = SeriesID;
    DELETE FROM KISeries WHERE KISeries.SeriesID = SeriesID;
END$$

CREATE OR REPLACE PROCEDURE KI_GetImagesBySeriesID(IN SeriesID CHAR(36))
BEGIN
    SELECT i.ImageID, i.FK_SeriesID, i.ImageRefStudyUID, i.ImageRefSeriesUID, i.ImageRefSOPUID,
           i.ImageRefClassUID, i.ImageSequence, i.ImagePresentationState, i.InsertedOn, i.LastUpdatedOn
    FROM KIImage i WHERE i.FK_SeriesID = SeriesID ORDER BY i.ImageSequence;
END$$

-- A NULL FromDate or ToDate does not filter.
CREATE OR REPLACE PROCEDURE KI_GetKIImagesBySeriesID(IN SeriesID CHAR(36), IN FromDate DATETIME, IN ToDate DATETIME)
BEGIN
    SELECT i.ImageID, i.FK_SeriesID, i.ImageRefStudyUID, i.ImageRefSeriesUID, i.ImageRefSOPUID,
           i.ImageRefClassUID, i.ImageSequence, i.ImagePresentationState, i.InsertedOn, i.LastUpdatedOn
    FROM KIImage i
    WHERE i.FK_SeriesID = SeriesID AND (FromDate IS NULL OR i.InsertedOn >= FromDate)
      AND (ToDate IS NULL OR i.InsertedOn <= ToDate)
    ORDER BY i.ImageSequence;
END$$

CREATE OR REPLACE PROCEDURE KI_InsertImage(OUT ImageID CHAR(36), IN FK_SeriesID CHAR(36),
    IN ImageRefStudyUID VARCHAR(64), IN ImageRefSeriesUID VARCHAR(64), IN ImageRefSOPUID VARCHAR(64),
    IN ImageRefClassUID VARCHAR(64), IN ImageSequence INT, IN ImagePresentationState LONGTEXT,
    OUT InsertedOn DATETIME, OUT LastUpdatedOn DATETIME)
BEGIN
    SET ImageID = UUID(), InsertedOn = NOW(), LastUpdatedOn = InsertedOn;
    INSERT INTO KIImage (ImageID, FK_SeriesID, ImageRefStudyUID, ImageRefSeriesUID, ImageRefSOPUID,
        ImageRefClassUID, ImageSequence, ImagePresentationState, InsertedOn, LastUpdatedOn)
    VALUES (ImageID, FK_SeriesID, ImageRefStudyUID, ImageRefSeriesUID, ImageRefSOPUID,
        ImageRefClassUID, ImageSequence, ImagePresentationState, InsertedOn, LastUpdatedOn);
END$$

CREATE OR REPLACE PROCEDURE KI_UpdateImage(IN ImageID CHAR(36), IN ImageRefStudyUID VARCHAR(64),
    IN ImageRefSeriesUID VARCHAR(64), IN ImageRefSOPUID VARCHAR(64), IN ImageRefClassUID VARCHAR(64),
    IN ImageSequence INT, IN ImagePresentationState LONGTEXT, OUT LastUpdatedOn DATETIME)
BEGIN
    SET LastUpdatedOn = NOW();
    UPDATE KIImage i SET i.ImageRefStudyUID = ImageRefStudyUID, i.ImageRefSeriesUID = ImageRefSeriesUID,
        i.ImageRefSOPUID = ImageRefSOPUID, i.ImageRefClassUID = IFNULL(ImageRefClassUID, ''),
        i.ImageSequence = ImageSequence, i.ImagePresentationState = ImagePresentationState,
        i.LastUpdatedOn = LastUpdatedOn
    WHERE i.ImageID = ImageID;
END$$

CREATE OR REPLACE PROCEDURE KI_DeleteImage(IN ImageID CHAR(36))
BEGIN
    DELETE FROM KIImage WHERE KIImage.ImageID = ImageID;
END$$

DELIMITER ;
