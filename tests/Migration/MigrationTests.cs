/*
 * Runs SQLMigration against scratch SQLite databases, which are created per test in a unique temp
 * folder and deleted in Dispose. Each test writes rows with parameterised ODBC commands and builds
 * a configuration from the helper methods. It then runs the migration either directly through
 * PerformMigration or through MigrationThread against a real ProgressDialog. Finally it reads
 * destination rows back as pipe-joined strings. The tests cover the status texts shown, cleaning,
 * the pre, post and close scripts, rollback on failure, schema refusal, export to and import from
 * an XML file, and autonumbers.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Schema;
using SQLMigration;
using SQLMigrator;
using Xunit;
using MigrationTask = SQLMigration.Migration.CallbackInfo.Task;

namespace BeldeLor.Tests.Migration
{
    /// <summary>
    /// Migrations between SQLite files (unixODBC, libsqliteodbc's SQLite3 driver) in a temp folder.
    /// Migration reads Config.xsd from the current directory, the test output folder. The dialog
    /// needs an X display (test.sh runs the tests under xvfb-run).
    /// </summary>
    public class MigrationTests : IDisposable
    {
        /// <summary>
        /// Database splits this text on semicolons and runs one statement at a time, so no
        /// statement here may itself contain a semicolon.
        /// </summary>
        private const string Schema =
            "CREATE TABLE [Patient] ([PatientID] INTEGER PRIMARY KEY AUTOINCREMENT, [Name] TEXT);" +
            "CREATE TABLE [Study] ([StudyID] INTEGER PRIMARY KEY AUTOINCREMENT, [PatientID] INTEGER, [Size] REAL);" +
            "CREATE TABLE [Setting] ([Name] TEXT PRIMARY KEY, [Value] TEXT);" +
            "CREATE TABLE [Image] ([ImageID] INTEGER PRIMARY KEY AUTOINCREMENT, [Caption] TEXT);" +
            "CREATE TABLE [MigrationLog] ([Step] TEXT)";

        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets its own
        /// folder and databases.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "MigrationTests." + Guid.NewGuid().ToString("N"));

        public MigrationTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void OdbcToOdbcCleansRunsTheScriptsAndCopiesAllButCleanOnlyTables()
        {
            string source = Database("source.db");
            string destination = Database("destination.db");
            Execute(source, "INSERT INTO [Patient] VALUES (?, ?)", 5, "Ann Lee");
            Execute(source, "INSERT INTO [Patient] VALUES (?, ?)", 9, "Bob Roe");
            Execute(source, "INSERT INTO [Study] VALUES (?, ?, ?)", 11, 9, 2.5);
            Execute(source, "INSERT INTO [Setting] VALUES (?, ?)", "Site", "North");
            Execute(source, "INSERT INTO [Image] VALUES (?, ?)", 100, "source image");
            // These destination rows must disappear. Patient is cleaned before the copy. Image,
            // listed as CleanOnly, is cleaned but never copied.
            Execute(destination, "INSERT INTO [Patient] VALUES (?, ?)", 1, "old patient");
            Execute(destination, "INSERT INTO [Image] VALUES (?, ?)", 1, "old image");
            // Scripts are split into batches at GO lines. The post script's last batch has no GO
            // after it and must still run, as the log check shows.
            string pre = Script("pre.sql", "INSERT INTO [MigrationLog] ([Step]) VALUES ('pre')\nGO\nINSERT INTO [Setting] ([Name], [Value]) VALUES ('Pre', 'yes')\nGO\n");
            string post = Script("post.sql", "UPDATE [Setting] SET [Value] = 'South' WHERE [Name] = 'Site'\nGO\nINSERT INTO [MigrationLog] ([Step]) VALUES ('post')\n");
            string close = Script("close.sql", "INSERT INTO [MigrationLog] ([Step]) VALUES ('closed')\n");

            List<string> stages = RunAsTheDialog(Configuration(
                "<Tables><Table Name='Patient'/><Table Name='Study'/><Table Name='Setting'/></Tables>" +
                "<ImageTables CleanOnly='true'><Table Name='Image'/></ImageTables>",
                Odbc(source, ""),
                Odbc(destination, $"PreMigrationScript='{pre}' PostMigrationScript='{post}' CloseConnectionScript='{close}' UseTransactions='true'")));

            // The stage list has no entry for Image because a CleanOnly table is only emptied.
            Assert.Equal(new[] { "Establishing Connections ...", "Cleaning Tables ...", "Migrating Tables ...",
                "Migrating Table: Patient", "Migrating Table: Study", "Migrating Table: Setting", "Disconnecting ..." }, stages);
            // IDs 5 and 9 arrive as 2 and 3. Without UpdateAutonumbers the autonumber column is
            // left out, and SQLite's AUTOINCREMENT continues after the cleaned row's 1.
            Assert.Equal(new[] { "2|Ann Lee", "3|Bob Roe" }, Rows(destination, "SELECT * FROM [Patient] ORDER BY [PatientID]"));
            // Study's own ID restarts at 1 the same way, while its PatientID of 9 is copied as is.
            Assert.Equal(new[] { "1|9|2.5" }, Rows(destination, "SELECT * FROM [Study]"));
            // Pre|yes surviving shows the pre script runs after the cleaning. Site turning into
            // South shows the post script runs after the copy.
            Assert.Equal(new[] { "Pre|yes", "Site|South" }, Rows(destination, "SELECT * FROM [Setting] ORDER BY [Name]"));
            Assert.Empty(Rows(destination, "SELECT * FROM [Image]"));
            Assert.Equal(new[] { "pre", "post", "closed" }, Rows(destination, "SELECT * FROM [MigrationLog]"));
        }

        [Fact]
        public void OdbcToAnXmlFileAndBackIntoOdbc()
        {
            string source = Database("source.db");
            string destination = Database("destination.db");
            string file = Path.Combine(folder, "migration.xml");
            Execute(source, "INSERT INTO [Patient] VALUES (?, ?)", 5, "Ann Lee");
            Execute(source, "INSERT INTO [Study] VALUES (?, ?, ?)", 11, 5, 1.5);
            // The null Size checks that DBNull survives the round trip through the file; Rows
            // shows it as an empty field.
            Execute(source, "INSERT INTO [Study] VALUES (?, ?, ?)", 12, 5, DBNull.Value);
            const string tables = "<Tables><Table Name='Patient'/><Table Name='Study'/></Tables>";

            List<string> exportStages = RunAsTheDialog(Configuration(tables, Odbc(source, ""), $"<XMLFile FileName='{file}'/>"));
            // UpdateAutonumbers on import keeps the IDs 5, 11 and 12 from the file instead of
            // renumbering them.
            List<string> importStages = RunAsTheDialog(Configuration(tables, $"<XMLFile FileName='{file}'/>", Odbc(destination, "UpdateAutonumbers='true'")));

            string[] expected = { "Establishing Connections ...", "Cleaning Tables ...", "Migrating Tables ...",
                "Migrating Table: Patient", "Migrating Table: Study", "Disconnecting ..." };
            Assert.Equal(expected, exportStages);
            Assert.Equal(expected, importStages);
            Assert.Contains("<Study>", File.ReadAllText(file));
            Assert.Equal(new[] { "5|Ann Lee" }, Rows(destination, "SELECT * FROM [Patient]"));
            Assert.Equal(new[] { "11|5|1.5", "12|5|" }, Rows(destination, "SELECT * FROM [Study] ORDER BY [StudyID]"));

            // A file that cannot be written fails the migration.
            string unwritable = Path.Combine(folder, "missing", "migration.xml");
            // Called directly with a null callback, so the IOException reaches the test instead of
            // ending in the dialog's message box.
            Assert.ThrowsAny<IOException>(() => new SQLMigration.Migration(
                Configuration(tables, Odbc(source, ""), $"<XMLFile FileName='{unwritable}'/>"), null).PerformMigration());
        }

        [Fact]
        public void AConfigurationFailingTheSchemaIsRefusedBeforeAnythingIsTouched()
        {
            string source = Database("source.db");
            string destination = Database("destination.db");
            Execute(source, "INSERT INTO [Patient] VALUES (?, ?)", 5, "Ann Lee");
            Execute(destination, "INSERT INTO [Patient] VALUES (?, ?)", 1, "old patient");
            List<MigrationTask> tasks = new List<MigrationTask>();

            XmlSchemaException refusal = Assert.ThrowsAny<XmlSchemaException>(() => new SQLMigration.Migration(
                Configuration("<Tables><Table Nome='Patient'/></Tables>", Odbc(source, ""), Odbc(destination, "")),
                info => tasks.Add(info.mCurrentTask)).PerformMigration());

            Assert.Contains("Nome", refusal.Message);
            // The callback reports only DISCONNECTING twice, with no connecting or migrating task,
            // and the destination keeps its old row. Validation therefore comes before any
            // database work.
            Assert.Equal(new[] { MigrationTask.DISCONNECTING, MigrationTask.DISCONNECTING }, tasks.ToArray());
            Assert.Equal(new[] { "1|old patient" }, Rows(destination, "SELECT * FROM [Patient]"));
        }

        [Fact]
        public void AFailingPostMigrationScriptRollsBackTheCleaningAndTheMigratedRows()
        {
            string source = Database("source.db");
            string destination = Database("destination.db");
            Execute(source, "INSERT INTO [Patient] VALUES (?, ?)", 5, "Ann Lee");
            Execute(destination, "INSERT INTO [Patient] VALUES (?, ?)", 1, "old patient");
            Execute(destination, "INSERT INTO [Setting] VALUES (?, ?)", "Old", "x");
            string pre = Script("pre.sql", "INSERT INTO [MigrationLog] ([Step]) VALUES ('pre')\n");
            // The post script fails on a missing table after the cleaning, the pre script and the
            // copy have already run against the destination.
            string post = Script("post.sql", "UPDATE [NoSuchTable] SET [Value] = 1\n");

            Assert.ThrowsAny<OdbcException>(() => new SQLMigration.Migration(Configuration(
                "<Tables><Table Name='Patient'/><Table Name='Setting'/></Tables>",
                Odbc(source, ""), Odbc(destination, $"PreMigrationScript='{pre}' PostMigrationScript='{post}'")), null).PerformMigration());

            // All three checks expect the destination exactly as it was before the run: old rows
            // back in place and no log row from the pre script.
            Assert.Equal(new[] { "1|old patient" }, Rows(destination, "SELECT * FROM [Patient]"));
            Assert.Equal(new[] { "Old|x" }, Rows(destination, "SELECT * FROM [Setting]"));
            Assert.Empty(Rows(destination, "SELECT * FROM [MigrationLog]"));
        }

        [Fact]
        public void AutonumberColumnsAreLeftOutUnlessUpdateAutonumbers()
        {
            string source = Database("source.db");
            string renumbered = Database("renumbered.db");
            string kept = Database("kept.db");
            Execute(source, "INSERT INTO [Patient] VALUES (?, ?)", 5, "Ann Lee");
            Execute(source, "INSERT INTO [Patient] VALUES (?, ?)", 9, "Bob Roe");
            const string tables = "<Tables><Table Name='Patient'/></Tables>";

            // Without the attribute, the new database numbers patients from 1. With
            // UpdateAutonumbers, given here in capitals, the IDs 5 and 9 are kept.
            new SQLMigration.Migration(Configuration(tables, Odbc(source, ""), Odbc(renumbered, "")), null).PerformMigration();
            new SQLMigration.Migration(Configuration(tables, Odbc(source, ""), Odbc(kept, "UpdateAutonumbers='TRUE'")), null).PerformMigration();

            Assert.Equal(new[] { "1|Ann Lee", "2|Bob Roe" }, Rows(renumbered, "SELECT * FROM [Patient] ORDER BY [PatientID]"));
            Assert.Equal(new[] { "5|Ann Lee", "9|Bob Roe" }, Rows(kept, "SELECT * FROM [Patient] ORDER BY [PatientID]"));
        }

        /// <summary>
        /// Runs MigrationThread's thread procedure on a worker, as Main does, against a dialog and
        /// returns the texts its status label showed. A failure shows a message box that nobody
        /// closes, so the wait is bounded.
        /// </summary>
        private List<string> RunAsTheDialog(string configuration)
        {
            // The thread reads its configuration from a file, so it is written into the test
            // folder first. Each call overwrites the previous file.
            string file = Path.Combine(folder, "configuration.xml");
            File.WriteAllText(file, configuration);
            List<string> texts = new List<string>();
            using (ProgressDialog dialog = new ProgressDialog())
            {
                Label status = null;
                // The status label is taken to be the dialog's Label control, the last one found
                // if there are several. Each text it changes to is recorded in order.
                foreach (Control control in dialog.Controls)
                    if (control is Label label)
                        status = label;
                status.TextChanged += delegate { texts.Add(status.Text); };
                Thread worker = new Thread(new MigrationThread(file, dialog).MigrationThreadProc) { IsBackground = true };
                dialog.SetThreadObject(worker);
                worker.Start();
                // Thirty seconds bounds a run that stalls on an unclosed message box. The
                // assertion text lists the stages reached, which shows where the run stopped.
                Assert.True(worker.Join(TimeSpan.FromSeconds(30)), "The migration failed: " + string.Join(" / ", texts));
            }
            return texts;
        }

        private static string Configuration(string tables, string source, string destination)
        {
            // The tables come first, then a single source and destination pair inside
            // DatabaseSequence. Both are element strings built by Odbc or written as an XMLFile
            // element.
            return "<DatabaseMigration xmlns='urn:schemas-beldelor-com:database-migration'>" + tables +
                "<DatabaseSequence><Source>" + source + "</Source><Destination>" + destination + "</Destination></DatabaseSequence>" +
                "</DatabaseMigration>";
        }

        private static string Odbc(string connectionString, string attributes)
        {
            // Values go unescaped into single-quoted attributes, so a connection string or path
            // must not contain a quote.
            return $"<Database Type='ODBC' ConnectionString='{connectionString}' {attributes}/>";
        }

        private string Script(string name, string text)
        {
            string file = Path.Combine(folder, name);
            File.WriteAllText(file, text);
            return file;
        }

        private string Database(string name)
        {
            string connectionString = "DRIVER=SQLite3;Database=" + Path.Combine(folder, name);
            foreach (string statement in Schema.Split(';'))
                Execute(connectionString, statement);
            return connectionString;
        }

        private static void Execute(string connectionString, string sql, params object[] values)
        {
            using (OdbcConnection connection = new OdbcConnection(connectionString))
            using (OdbcCommand command = new OdbcCommand(sql, connection))
            {
                connection.Open();
                // ODBC parameters are positional. Each ? is bound in the order the values are
                // added, and the name is ignored.
                foreach (object value in values)
                    command.Parameters.AddWithValue("?", value);
                command.ExecuteNonQuery();
            }
        }

        private static List<string> Rows(string connectionString, string sql)
        {
            List<string> rows = new List<string>();
            using (OdbcConnection connection = new OdbcConnection(connectionString))
            using (OdbcCommand command = new OdbcCommand(sql, connection))
            {
                connection.Open();
                using (OdbcDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        // Each row's values are joined with a pipe, and a DBNull becomes an empty
                        // field.
                        rows.Add(string.Join("|", values));
                    }
            }
            return rows;
        }
    }
}
