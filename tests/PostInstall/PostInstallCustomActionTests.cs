/*
 * Runs the post-install executable twice as a child process against a scratch database, built for
 * each test from the DICOMServer stub script, and checks the schema it leaves. The first run must
 * add the XMPP tables and Study's ReadStatus column. Rows written into them must survive the
 * second run, which must change no tables or columns. The child reaches the database through the
 * DICOMServer DSN in a temporary ini file that ODBCINI points to.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace BeldeLor.Tests.PostInstall
{
    /// <summary>
    /// Runs PostInstallCustomAction.exe (014) as the installer does, on the DSN DICOMServer. The
    /// DSN is pointed (through ODBCINI, for the child process only) at a scratch MariaDB database
    /// holding the host's tables of stubs/dicomserver/dicomserver.sql, so the shared DICOMServer
    /// database of the other tests is left alone. MariaDB is started by stubs/xmpp/start.sh.
    /// </summary>
    public class PostInstallCustomActionTests : IDisposable
    {
        private const string Database = "DICOMServerPostInstallTest";
        private const string Server = "Driver={MariaDB Unicode};Server=localhost;User=beldelor;Password=beldelor;";
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
        private readonly string odbcIni = Path.Combine(Path.GetTempPath(), "PostInstallCustomActionTests." + Guid.NewGuid().ToString("N") + ".ini");

        public PostInstallCustomActionTests()
        {
            // Dropping first clears a database left behind by a run that ended before Dispose.
            Execute(Server, "DROP DATABASE IF EXISTS " + Database);
            Execute(Server, "CREATE DATABASE " + Database);
            // The stub script is split at semicolons. Pieces that are empty once -- comments are
            // removed are skipped, so trailing text after the last statement is never sent.
            foreach (string statement in File.ReadAllText(Path.Combine(Root, "stubs", "dicomserver", "dicomserver.sql")).Split(';'))
            {
                if (Regex.Replace(statement, "--.*", "").Trim().Length > 0)
                    Execute(Server + "Database=" + Database + ";", statement);
            }
            // InitStmt puts every connection made through this DSN into the server's MSSQL SQL
            // mode.
            File.WriteAllText(odbcIni, "[DICOMServer]\nDriver=MariaDB Unicode\nServer=localhost\nDatabase=" + Database +
                "\nUser=beldelor\nPassword=beldelor\nInitStmt=SET SQL_MODE=MSSQL\n");
        }

        public void Dispose()
        {
            File.Delete(odbcIni);
            Execute(Server, "DROP DATABASE IF EXISTS " + Database);
        }

        [Fact]
        public void FirstRunCreatesTheXmppTablesAndReadStatusAndASecondRunChangesNothing()
        {
            // Exit code 0 means success. Tables and Columns list names in name and ordinal order,
            // so the expected arrays depend on that order.
            Assert.Equal(0, RunPostInstall());

            Assert.Equal(new[] { "Patient", "Study", "XMPPAccess", "XMPPPatientAccess", "XMPPRoster" }, Tables());
            Assert.Contains("ReadStatus", Columns("Study"));
            Assert.Equal(new[] { "UserGUID", "Nick" }, Columns("XMPPRoster"));
            Assert.Equal(new[] { "UserGUID", "PatientID" }, Columns("XMPPPatientAccess"));
            Assert.Equal(new[] { "UserGUID", "AccessType" }, Columns("XMPPAccess"));

            // Data written between the runs lets the second run show that it neither drops nor
            // recreates the XMPP tables or the ReadStatus column.
            Execute(Server + "Database=" + Database + ";", "INSERT INTO XMPPRoster (UserGUID, Nick) VALUES (?, ?)", "guid-1", "Ann");
            Execute(Server + "Database=" + Database + ";", "UPDATE Study SET ReadStatus = ? WHERE PatientID = ?", "Read", "PAT-0001");

            Assert.Equal(0, RunPostInstall());

            Assert.Equal(new[] { "Patient", "Study", "XMPPAccess", "XMPPPatientAccess", "XMPPRoster" }, Tables());
            // The full Study column list shows ReadStatus was appended once and not added again.
            Assert.Equal(new[] { "StudyInstanceUID", "PatientID", "StudyDate", "StudyDescription", "ReadStatus" }, Columns("Study"));
            Assert.Equal(new[] { "Ann" }, Strings("SELECT Nick FROM XMPPRoster WHERE UserGUID = 'guid-1'"));
            Assert.Equal(new[] { "Read" }, Strings("SELECT ReadStatus FROM Study WHERE PatientID = 'PAT-0001'"));
        }

        /// <summary>The exe as the installer starts it, under an X display (it is a WinForms program).</summary>
        private int RunPostInstall()
        {
            string exe = Path.Combine(Root, "build", "PostInstallCustomAction", "PostInstallCustomAction.exe");
            // Without DISPLAY, the exe is started under xvfb-run -a, which picks a free display
            // number for the WinForms program.
            bool display = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"));
            ProcessStartInfo info = new ProcessStartInfo(display ? "mono" : "xvfb-run", (display ? "" : "-a mono ") + "\"" + exe + "\"");
            info.UseShellExecute = false;
            // These variables apply to the child only. MONO_IOMAP=all lets Mono resolve paths
            // case-insensitively and with backslashes.
            info.EnvironmentVariables["ODBCINI"] = odbcIni;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                // A run lasting over a minute fails the test instead of blocking it.
                Assert.True(process.WaitForExit(60000));
                return process.ExitCode;
            }
        }

        private static List<string> Tables()
        {
            return Strings("SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = '" + Database + "' ORDER BY TABLE_NAME");
        }

        private static List<string> Columns(string table)
        {
            return Strings("SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = '" + Database +
                "' AND TABLE_NAME = '" + table + "' ORDER BY ORDINAL_POSITION");
        }

        private static List<string> Strings(string query)
        {
            List<string> values = new List<string>();
            using (OdbcConnection connection = new OdbcConnection(Server + "Database=" + Database + ";"))
            {
                connection.Open();
                // GetString on column 0 expects text, so every query passed here selects a single
                // string column.
                using (OdbcDataReader reader = new OdbcCommand(query, connection).ExecuteReader())
                    while (reader.Read())
                        values.Add(reader.GetString(0));
            }
            return values;
        }

        private static void Execute(string connectionString, string sql, params object[] values)
        {
            using (OdbcConnection connection = new OdbcConnection(connectionString))
            {
                // Parameters are bound to the ? markers by position, before the connection opens.
                OdbcCommand command = new OdbcCommand(sql, connection);
                foreach (object value in values)
                    command.Parameters.AddWithValue("?", value);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
