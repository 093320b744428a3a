/*
 * Builds the GUI's roster from the database and keeps it current from pipe messages. RosterManager
 * holds the form given to Initialize and passes it lists of RosterRow objects along with an
 * operation name: the full list read over ODBC, a single access-type change, or a single presence
 * entry parsed from XML. After pushing the database list, it sends a Roster request over the named
 * pipe. Initialize must run first, because every method that reaches the form uses the static
 * field it sets.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Xml;

namespace belriNix
{
    public class RosterRow
    {
        public string Nick;
        private string accessType;
        private string status;
        public string UserGUID;
        public Boolean HasKey;
        public RosterRow(string nick, string status, string accessType, string userGUID, Boolean hasKey)
        {
            Nick = nick;
            AccessType = accessType;
            Status = status;
            UserGUID = userGUID;
            HasKey = hasKey;
        }
        public string AccessType
        {
            get
            {
                // Only the stored code "F" maps to "Full". Any other value, including null for a
                // user with no access record, reads back as "Restricted".
                if (accessType == "F")
                    return "Full";
                else
                    return "Restricted";
            }
            set
            {
                accessType = value;
            }
        }
        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }
    }

    public static class RosterManager
    {
        static fentaTec_XMPP_GUI Form;

        public static void Initialize(fentaTec_XMPP_GUI form)
        {
            try
            {
                // The form must be stored before RefreshRoster runs, since that method uses it.
                // Failures here are dropped without logging.
                Form = form;
                RefreshRoster();
                
            }
            catch (Exception) { }
        }

        public static void RequestRosterPresenceInfo()
        {
            Log.Debug("RosterManager.RequestRosterPresenceInfo()");
            try
            {
                // Only sends the request over the pipe; nothing is awaited or returned here.
                NamedPipeManager.Send("<message><Roster/></message>");
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        public static List<RosterRow> GetRoster()
        {
            Log.Debug("RosterManager.GetRoster()");
            List<RosterRow> list = new List<RosterRow>();
            try
            {
                OdbcConnection conn = new OdbcConnection(FentaTec.GetConnectionString());
                // The LEFT OUTER JOIN keeps roster users that have no XMPPAccess row. Their
                // AccessType comes back as DBNull, which the as cast turns into null and RosterRow
                // then reports as Restricted.
                string SQL = String.Format("SELECT r.Nick, a.AccessType, r.UserGUID FROM XMPPRoster r LEFT OUTER JOIN XMPPAccess a ON r.UserGUID = a.UserGUID");
                OdbcCommand cmd = new OdbcCommand(SQL, conn);
                conn.Open();
                try
                {
                    OdbcDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // Status starts empty and HasKey false, since the query reads neither.
                        RosterRow row = new RosterRow(reader["Nick"] as string, "", reader["AccessType"] as string, reader["UserGUID"] as string, false);
                        list.Add(row);
                    }
                }
                finally
                {
                    // Closing in finally releases the connection even when reading throws. The
                    // exception still reaches the outer catch, which logs it and returns whatever
                    // rows were added before the failure.
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
            return list;
        }
        public static void RefreshRoster()
        {
            Log.Debug("RosterManager.RefreshRoster()");
            try
            {
                // The full database list is pushed to the form before presence is requested.
                Form.RosterManip("FullUpdate", GetRoster());
                RequestRosterPresenceInfo();
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        public static void SetUserAccessType(string userGuid, string accessType)
        {
            Log.Debug("RosterManager.SetUserAccessType(" + userGuid + "," + accessType + ")");
            try
            {
                // Only the access type and GUID in this row come from the arguments; the nick and
                // status fields are fixed text.
                RosterRow row = new RosterRow("OOO","OOO",accessType,userGuid, false);
                List<RosterRow> rows = new List<RosterRow>();
                rows.Add(row);
                Form.RosterManip("AccessType", rows);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        public static void HandlePressenceMessage(XmlNode node)
        {
            Log.Debug("RosterManager.SetUserAccessType(" + node.OuterXml + ")");
            try
            {
                // An XPath starting with // searches the whole document that owns node, not only
                // its children, so the first matching element anywhere is used.
                XmlNode userGuidNode = node.SelectSingleNode("//UserGUID");
                if (userGuidNode != null)
                {
                    XmlNode statusNode = node.SelectSingleNode("//Status");
                    // A message lacking UserGUID or Status is ignored without logging.
                    if (statusNode != null)
                    {
                        XmlNode nickNode = node.SelectSingleNode("//Nick");
                        // With a Nick the entry goes to the form as UserAdd; without one it goes
                        // as UserUpdateStatus, carrying just status and GUID.
                        if (nickNode != null)
                        {
                            RosterRow row = new RosterRow(nickNode.InnerText, statusNode.InnerText, "OOO", userGuidNode.InnerText, false);
                            List<RosterRow> rows = new List<RosterRow>();
                            rows.Add(row);
                            Form.RosterManip("UserAdd", rows);
                        }
                        else
                        {
                            RosterRow row = new RosterRow("OOO", statusNode.InnerText, "OOO", userGuidNode.InnerText, false);
                            List<RosterRow> rows = new List<RosterRow>();
                            rows.Add(row);
                            Form.RosterManip("UserUpdateStatus", rows);

                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }
    }
}
