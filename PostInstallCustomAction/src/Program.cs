using System;
using System.Data.Odbc;
using System.Windows.Forms;

namespace PostInstallCustomAction
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            String ConnectionString = "DSN=DICOMServer;Trusted_Connection=Yes";
            String sqlRoster = "CREATE TABLE XMPPRoster ([UserGUID] Text, [Nick] Text)";
            String sqlUserPatientAccess = "CREATE TABLE XMPPPatientAccess ([UserGUID] Text, [PatientID] Text)";
            
            String sqlUserAccess = "CREATE TABLE XMPPAccess ([UserGUID] Text, [AccessType] Text)";

            // Each table is created on its own; one that already exists fails its CREATE, and the
            // others are still made, so a rerun completes what an earlier run left undone.
            ExecuteNonQuery(sqlRoster, ConnectionString);
            ExecuteNonQuery(sqlUserPatientAccess, ConnectionString);
            ExecuteNonQuery(sqlUserAccess, ConnectionString);

            // Runs regardless of the table step; a second run fails here because the column
            // exists, and that failure is swallowed.
            String sqlAlterTable = "ALTER TABLE Study ADD COLUMN [ReadStatus] Text";
            ExecuteNonQuery(sqlAlterTable, ConnectionString);
        }
        /// <summary>
        /// Returns true only when the statement executed; connection or SQL errors are swallowed
        /// and yield false.
        /// </summary>
        static private bool ExecuteNonQuery(String SqlText, String ConnectionString)
        {
            bool RetVal = false;
            try
            {
                OdbcConnection MyConnection = new OdbcConnection(ConnectionString);
                OdbcCommand MyCommand = new OdbcCommand(SqlText, MyConnection);
                MyConnection.Open();
                try
                {
                    MyCommand.ExecuteNonQuery();
                    RetVal = true;
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Closes even when the statement throws.
                    MyConnection.Close();
                }
            }
            catch (Exception )
            {
            }
            return (RetVal);
        }
    }
}
