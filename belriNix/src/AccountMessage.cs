/*
 * Carries the account details returned by the activation server across the named pipe as an
 * UpdateAccountInfo element, and answers any reply by sending a Shutdown message.
 */
using System;
using System.Xml;

namespace belriNix
{
	class AccountMessage : NamedPipeRequest
	{
		string Username = null;
		string Password = null;
		string XmppServer = null;
		string XmppBot = null;
		
		public AccountMessage(string username, string password, string xmppServer, string xmppBot)
		{
			this.Username = username;
			this.Password = password;
			this.XmppServer = xmppServer;
			this.XmppBot = xmppBot;
		}
		
		public override void HandleResponse(XmlNode response)
		{
			// The reply's content is not read; receiving any reply triggers the shutdown.
			NamedPipeManager.Send("<message><Shutdown/></message>");
		}
		
		public override XmlNode CreateMessage()
		{
			Log.Debug("Creating AccountMessage.");
			
			XmlDocument outer = null;
		
			try
			{
				outer = new XmlDocument();
				
				XmlElement node = AddChildElement(outer, outer, "UpdateAccountInfo");
				AddChildElement(outer, node, "Username", Username);
				AddChildElement(outer, node, "Password", Password);
				AddChildElement(outer, node, "XmppServer", XmppServer);
				AddChildElement(outer, node, "XmppBot", XmppBot);
			}
			catch(Exception e)
			{
				Log.Exception(e);
			}
				
			if(outer == null)
				return null;
				
			// The first child is the UpdateAccountInfo element, which Send then wraps in a message
			// element with an id.
			return outer.FirstChild;
		}
	}
}
