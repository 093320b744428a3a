/*
 * Turns register responses into console messages on the form given to Init, which has to be called
 * first. A response with both id and JID child elements counts as an acceptance. UserAcceptedID
 * then takes the matching pending request out of IdRequestCollection and reports it with the nick
 * stored there. A response whose status attribute is FAILURE shows its text as an error, and any
 * other shape is ignored.
 */
namespace belriNix
{
    using System;
    using System.Xml;

    internal static class IDResponse
    {
        /// <summary>
        /// Shared by every handler; until Init runs it is null, and handler calls that reach it
        /// fail and are only logged.
        /// </summary>
        private static fentaTec_XMPP_GUI Form;

        public static void HandleRegisterResponse(XmlNode registerResponse)
        {
            Log.Debug("IDResponse.HandleRegisterResponse(" + registerResponse.OuterXml + ")");
            try
            {
                XmlNode idNode = registerResponse.SelectSingleNode("id");
                XmlNode jidNode = registerResponse.SelectSingleNode("JID");
                if ((idNode != null) && (jidNode != null))
                {
                    string id = idNode.InnerText;
                    string userJID = jidNode.InnerText;
                    UserAcceptedID(userJID, id);
                }
                else if (((registerResponse.Attributes != null) && (registerResponse.Attributes["status"] != null)) && (registerResponse.Attributes["status"].Value == "FAILURE"))
                {
                    Form.AppendIdRequestConsoleText("Error: " + registerResponse.InnerText);
                }
            }
            catch (Exception exception)
            {
                Log.Exception(exception);
            }
        }

        public static void Init(fentaTec_XMPP_GUI form)
        {
            Form = form;
        }

        public static void UserAcceptedID(string userJID, string id)
        {
            Log.Debug("IDResponse.UserAcceptedID(" + userJID + "," + id + ")");
            try
            {
                // Because the entry is removed here, a repeated acceptance for the same ID finds
                // nothing and is reported only once, and IDs that were never requested are
                // ignored.
                IdRequestData data = IdRequestCollection.GetIdRequest(id);
                if (data != null)
                {
                    Form.AppendIdRequestConsoleText(data.Nick + " has accepted your request for ID: " + id + ".");
                    Form.SetIdText(id + " : ACCEPTED");
                }
            }
            catch (Exception exception)
            {
                Log.Exception(exception);
            }
        }

        public static string GetUsernameFromJID(string jid)
        {
            Log.Debug("IDResponse.GetUsernameFromJID(" + jid + ")");
            string username = string.Empty;
            try
            {
                if (jid.Contains("@"))
                {
                    username = jid.Split(new char[] { '@' })[0];
                }
                else
                {
                    username = jid;
                }
            }
            catch (Exception exception)
            {
                Log.Exception(exception);
            }
            return username;
        }
    }
}
