-- Example source database for SQLMigrator (README): two small tables.
CREATE TABLE IF NOT EXISTS [Patient] ([PatientID] INTEGER PRIMARY KEY AUTOINCREMENT, [Name] TEXT);
CREATE TABLE IF NOT EXISTS [Study] ([StudyID] INTEGER PRIMARY KEY AUTOINCREMENT, [PatientID] INTEGER, [Description] TEXT);
INSERT OR REPLACE INTO [Patient] VALUES (5, 'Ann Lee'), (9, 'Bob Roe');
INSERT OR REPLACE INTO [Study] VALUES (11, 5, 'CT head'), (12, 9, 'MR knee');
