/*
 * Reads settings from the local machine registry and edits per-user rows in the XMPP tables over
 * ODBC, then tells the pipe peer about each change. The connection string and install folder are
 * read once and cached in static fields guarded by fetched flags. SetUserAccessType updates a
 * user's access row, inserts one when nothing matched, and then sends a PatientAccess message.
 * RemoveUser deletes the user's rows from three tables and sends a Deregister message. Each
 * database call opens its own connection and closes it in a finally block.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.Odbc;
using System.Xml;
using Microsoft.Win32;

namespace belriNix
{
	/// <summary>
	/// Keeps track of information for fentaTec
	/// </summary>
	public static class FentaTec
	{
		
		public static void SetUserAccessType(string userGuid, string accessLevel)
		{
			// ODBC binds ? placeholders by position, not by name, so parameters must be added in
			// placeholder order: AccessType first here.
			string queryText =
				@"
                UPDATE  XMPPAccess 
                SET     AccessType = ? 
                WHERE   UserGUID = ?";
		
			OdbcConnection conn = new OdbcConnection(FentaTec.GetConnectionString());
			OdbcCommand updateCommand = new OdbcCommand(queryText, conn);
			// Null arguments are stored as empty strings.
			updateCommand.Parameters.AddWithValue("@AccessType", accessLevel ?? String.Empty);
			updateCommand.Parameters.AddWithValue("@UserGUID", userGuid ?? String.Empty);
			conn.Open();
			
			int result = 0;
			try
			{
				result = updateCommand.ExecuteNonQuery();
			}
			finally
			{
				conn.Close();
			}
			
			// Zero rows updated means the user has no row yet, so one is inserted, giving an
			// update-or-insert in two separate statements.
			if(result == 0)
			{
				OdbcConnection insConn = new OdbcConnection(FentaTec.GetConnectionString());
				string insText =
					@"
                    INSERT INTO XMPPAccess (UserGUID, AccessType) 
                    VALUES (?, ?)";

				// In this statement UserGUID comes first, matching the column order of the INSERT.
				OdbcCommand insCommand = new OdbcCommand(insText, insConn);
				insCommand.Parameters.AddWithValue("@UserGUID", userGuid ?? String.Empty);
				insCommand.Parameters.AddWithValue("@AccessType", accessLevel ?? String.Empty);
				insConn.Open();
				try
				{
					result = insCommand.ExecuteNonQuery();
				}
				finally
				{
					insConn.Close();
				}													
			}
			
			// The values are set through InnerText, so the DOM escapes them instead of pasting
			// them into the markup.
			XmlDocument doc = new XmlDocument();
			doc.InnerXml = "<message><PatientAccess><UserGUID/><AccessLevel/></PatientAccess></message>";

			XmlNode guidNode = doc.SelectSingleNode("//UserGUID");
			guidNode.InnerText = userGuid;
			
			XmlNode levelNode = doc.SelectSingleNode("//AccessLevel");
			levelNode.InnerText = accessLevel;			
			
			NamedPipeManager.Send(doc.InnerXml);
		}

        /// <summary>
        /// Read once per process; a missing key or value gives the default DSN. If the read throws,
        /// the fetched flag is already set and every later call returns an empty string.
        /// </summary>
        public static string GetConnectionString()
        {
            try
            {
                if (connectionStringFetched == false)
                {
                    connectionStringFetched = true;

                    RegistryKey registryKey = Registry.LocalMachine;
                    registryKey = registryKey.OpenSubKey("SOFTWARE\\fentaTec Medical\\fentaTec\\Settings");
                    Object key = registryKey != null ? registryKey.GetValue("Secondary Database Connection String") : null;

                    if (key != null)
                    {
                        string connectionString = key as string;
                        if (!String.IsNullOrEmpty(connectionString))
                        {
                            // A leading "ODBC;" prefix is stripped, so "ODBC;DSN=X" becomes
                            // "DSN=X". A value that is only "ODBC;" has length 5 and is kept
                            // whole.
                            if (connectionString.IndexOf("ODBC;") == 0 && connectionString.Length > 5)
                                ConnectionString = connectionString.Substring(5);
                            else
                                ConnectionString = connectionString;
                        }
                        else
                            ConnectionString = "DSN=DICOMServer;Trusted_Connection=Yes";
                    }
                    else
                        ConnectionString = "DSN=DICOMServer;Trusted_Connection=Yes";
                }
            }
            catch (Exception)
            {
            }
            
            return ConnectionString;
        }

		public static string GetInstallDir()
		{
			// The flag is set before the read, so the registry is consulted at most once per
			// process.
			if(!installDirFetched)
			{
				installDirFetched = true;
				
				RegistryKey key = Registry.LocalMachine;
				key = key.OpenSubKey("SOFTWARE\\fentaTec Medical\\fentaTec\\Settings");
				Object installDirKey = key.GetValue("Install Dir");
			
				if(installDirKey != null)
				{
					InstallDir = installDirKey as string;
									
					// Adds a trailing backslash so callers can append a file name directly: a
					// value ending in "Tools" becomes "Tools\".
					if(!String.IsNullOrEmpty(InstallDir) && !InstallDir.EndsWith("\\"))
						InstallDir += "\\";
				}
			}
			
			return InstallDir;
		}
        
        /// <summary>
        /// Runs the given SQL text unchanged with no parameters and returns ExecuteNonQuery's
        /// count. Exceptions from Open or the query reach the caller.
        /// </summary>
        public static int IssueFentaTecDatabaseCommand(string command)
        {
            int result = -1;

            OdbcConnection conn = new OdbcConnection(FentaTec.GetConnectionString());
            OdbcCommand sqlCommand = new OdbcCommand(command, conn);
            conn.Open();
            try
            {
                result = sqlCommand.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }

            return result;
        }

        /// <summary>
        /// Binds userGuid to the single ? placeholder in the command; a null becomes an empty
        /// string.
        /// </summary>
        private static int IssueFentaTecDatabaseCommand(string command, string userGuid)
        {
            int result = -1;

            OdbcConnection conn = new OdbcConnection(FentaTec.GetConnectionString());
            OdbcCommand sqlCommand = new OdbcCommand(command, conn);
            sqlCommand.Parameters.AddWithValue("@UserGUID", userGuid ?? String.Empty);
            conn.Open();
            try
            {
                result = sqlCommand.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }

            return result;
        }

		public static void RemoveUser(string userGuid)
		{
			// Rows are removed from the roster, access and patient-access tables in that order,
			// each on its own connection with no shared transaction.
			FentaTec.IssueFentaTecDatabaseCommand("DELETE FROM XMPPRoster WHERE UserGUID = ?", userGuid);
			FentaTec.IssueFentaTecDatabaseCommand("DELETE FROM XMPPAccess WHERE UserGUID = ?", userGuid);
			FentaTec.IssueFentaTecDatabaseCommand("DELETE FROM XMPPPatientAccess WHERE UserGUID = ?", userGuid);

			
			XmlDocument doc = new XmlDocument();
			doc.InnerXml = "<message id=\"98243d94n\"><Deregister><JID/></Deregister></message>";

			XmlNode jidNode = doc.SelectSingleNode("//JID");
			// The JID is the user GUID followed by a fixed domain suffix.
			jidNode.InnerText = userGuid + "@chat.example";
			
			NamedPipeManager.Send(doc.InnerXml);
		}

		/// <summary>
		/// This stays empty until GetConnectionString reads it, and stays empty if that read
		/// throws.
		/// </summary>
		private static string ConnectionString = String.Empty;
		private static bool connectionStringFetched = false;		
		
		private static string InstallDir = String.Empty;
		private static bool installDirFetched = false;				
	}
}
