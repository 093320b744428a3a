-- Stand-in for the DICOM server's own tables that belriNix (001) and PostInstallCustomAction
-- (014) use: Patient (read by 001's patient lists) and Study (014 adds its ReadStatus column).
-- The XMPP tables are not here: 014 creates them. Loaded into the database DICOMServer by
-- stubs/xmpp/start.sh, and loading it again changes nothing. Each statement ends at a semicolon
-- (none in these comments).
CREATE TABLE IF NOT EXISTS Patient (
  PatientID VARCHAR(64) NOT NULL PRIMARY KEY,
  PatientsName VARCHAR(255) NULL
);
CREATE TABLE IF NOT EXISTS Study (
  StudyInstanceUID VARCHAR(64) NOT NULL PRIMARY KEY,
  PatientID VARCHAR(64) NOT NULL,
  StudyDate DATE NULL,
  StudyDescription VARCHAR(255) NULL
);
INSERT IGNORE INTO Patient (PatientID, PatientsName) VALUES
  ('PAT-0001', 'Doe^Jane'),
  ('PAT-0002', 'Roe^Richard');
INSERT IGNORE INTO Study (StudyInstanceUID, PatientID, StudyDate, StudyDescription) VALUES
  ('1.2.826.0.1.3680043.2.1125.1.1', 'PAT-0001', '2009-03-12', 'CT Chest'),
  ('1.2.826.0.1.3680043.2.1125.1.2', 'PAT-0002', '2009-04-02', 'MR Knee');
