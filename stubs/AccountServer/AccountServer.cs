// Stand-in for the account server that belriNix (001) asks to create or activate a user's XMPP
// account: an HTTP listener (default http://127.0.0.1:8089/, any path) answering
// ?username=U&password=P&isFentaTec=true[&create=true] with the <response> document that 001's
// Account reads. Accounts are kept in memory: create makes one (a taken name is an error),
// activate checks the name and password. A success carries the XMPP account that the XMPP
// service then signs in with.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;

namespace AccountServer
{
	public static class AccountServer
	{
		private const string XmppServer = "chat.example";
		private const string XmppBot = "bot@chat.example";

		private class Account
		{
			public string Password;
			public string XmppPassword;
		}

		private static readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);

		public static void Main(string[] args)
		{
			string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8089/";
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			Console.WriteLine("Account server stand-in listening on " + prefix);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string answer = Answer(context.Request.QueryString["username"], context.Request.QueryString["password"],
					context.Request.QueryString["isFentaTec"], context.Request.QueryString["create"]);
				Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " user=" + context.Request.QueryString["username"]
					+ " create=" + context.Request.QueryString["create"] + " -> " + answer.Substring(0, answer.IndexOf('>') + 1));
				byte[] body = Encoding.UTF8.GetBytes(answer);
				context.Response.ContentType = "text/xml; charset=utf-8";
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		private static string Answer(string username, string password, string isFentaTec, string create)
		{
			if (isFentaTec != "true")
				return Error("InvalidRequest", "Only fentaTec clients can activate accounts here.");
			if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
				return Error("MissingCredentials", "Please enter a user name and a password.");

			Account account;
			lock (Accounts)
			{
				if (create == "true")
				{
					if (Accounts.ContainsKey(username))
						return Error("UsernameTaken", "The user name " + username + " is already taken.");
					account = new Account();
					account.Password = password;
					account.XmppPassword = Guid.NewGuid().ToString("N");
					Accounts.Add(username, account);
				}
				else if (!Accounts.TryGetValue(username, out account) || account.Password != password)
					return Error("InvalidCredentials", "The user name or password is incorrect.");
			}

			XmlDocument response = Response("success");
			Add(response, "username", username.ToLowerInvariant() + "@" + XmppServer);
			Add(response, "password", account.XmppPassword);
			Add(response, "xmppServer", XmppServer);
			Add(response, "xmppBot", XmppBot);
			return response.OuterXml;
		}

		private static string Error(string errorType, string message)
		{
			XmlDocument response = Response("error");
			Add(response, "errorType", errorType);
			Add(response, "message", message);
			return response.OuterXml;
		}

		private static XmlDocument Response(string state)
		{
			XmlDocument response = new XmlDocument();
			XmlElement root = response.CreateElement("response");
			root.SetAttribute("state", state);
			response.AppendChild(root);
			return response;
		}

		private static void Add(XmlDocument response, string name, string text)
		{
			response.DocumentElement.AppendChild(response.CreateElement(name)).InnerText = text;
		}
	}
}
