using System;
using System.Configuration;
using System.Net.Sockets;
using System.Reflection;
using System.Text;

using BeldeLor.VisualizationServices.Model;
using log4net;

namespace BeldeLor.VisualizationServices.BLL.Authentication
{
	/// <summary>
	/// The AuthenticationBLL class is the business logic layer class for authenticating users.  Users can be authenticated by either username and password or by an authentication token.  The AuthenticationBLL
	/// manages message exchanges with the authentication server for validating users and tokens.
	/// </summary>
	public class AuthenticationBLL
	{
		private static readonly ILog _log = LogManager.GetLogger("Authentication.BLL");

		/// <summary>
		/// The SendMessage method allows the authentication bll to write a binary message to the configured authentication server, and read the result.  This method is used by both the AuthenticateUser and AuthenticateUserByToken methods, allowing those methods to send
		/// </summary>
		/// <param name="bytesSent"></param>
		/// <param name="bytesReceived"></param>
		/// <param name="readLength"></param>
		private static void SendMessage(byte[] bytesSent, out byte[] bytesReceived, out int readLength)
		{
			//Opens a connection to the configured authentication server and port
			TcpClient authenticationConnection = null;

			try
			{
				authenticationConnection = new TcpClient(ConfigurationManager.AppSettings["AuthenticationServerIP"], Convert.ToInt32(ConfigurationManager.AppSettings["AuthenticationServerPort"]));
			}
			catch(Exception err)
			{
				if(_log.IsErrorEnabled)
					_log.Error("Authentication or connection to authentication server failed.", err);
				throw err;
			}

			try
			{


				//Gets the streams for reading and writing to the authentication server connection
				NetworkStream authenticationStream = authenticationConnection.GetStream();

				//Writes the bytes to the authentication server's network stream
				authenticationStream.Write(bytesSent, 0, bytesSent.Length);

				//Initializes the received bytes array and reads the authentication server's response bytes into the bytesReceived byte array,
				//until the message end sequence has arrived or the server closes the connection
				bytesReceived = new byte[100];
				readLength = 0;
				int read;
				do
				{
					if(readLength == bytesReceived.Length)
						Array.Resize(ref bytesReceived, bytesReceived.Length * 2);
					read = authenticationStream.Read(bytesReceived, readLength, bytesReceived.Length - readLength);
					readLength += read;
				} while(read > 0 && !Encoding.UTF8.GetString(bytesReceived, 0, readLength).EndsWith(ConfigurationManager.AppSettings["MessageEndSequence"]));

				//Closes the network stream and authentication server connection
				authenticationStream.Close();
				authenticationConnection.Close();

				
			}
			catch(Exception err)
			{
				if(_log.IsErrorEnabled)
					_log.Error(err.Message, err);
				throw err;
			}
			finally
			{
				authenticationConnection.Close();
			}
		}

		/// <summary>
		/// The AuthenticateUser method authenticates the username and password of the specified user.  If authentication succeeds, the token for the user is returned.  Typically
		/// the Authentication BLL is used by the Security BLL, which handles security related authentication for all services.
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="password"></param>
		/// <param name="token"></param>
		/// <returns></returns>
		public static bool AuthenticateUser(string userID, string password, out string token)
		{
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);
			#endregion

			//Sets the default return value to false
			bool authenticated = false;

			//Sets the default token to an empty string
			token = "";

			//Creates the authentication message the BLL will send to the authentication server
			byte[] bytesSent = CreateAuthenticationMessageByUser(userID,password);

			//Sets the default received byte and message length
			byte[] bytesReceived = null;
			int readLength = 0;

			//Sends the message to the authentication server and gets the response and length
			SendMessage(bytesSent, out bytesReceived, out readLength);	
		
			//Strips the message received from the authentication server			
			string receivedMessage = StripReceivedMessage(bytesReceived, readLength);	
			
			//Throws an exception if the message format is not recognized
			if(receivedMessage.Length == 0)
				throw new Exception("The format of message being received from server is not valid.");					
				
			//If the acknowledgment token from the server is the same as the configured acknowledgement token within this BLL,
			//the users was successfully authenticated and the token is returned
			if(receivedMessage.StartsWith(ConfigurationManager.AppSettings["AcknowledgementKey"]))
			{

				#region InfoLog
				if(_log.IsInfoEnabled)
					_log.Info("User authenticated: " + userID);
				#endregion

				//Trims the acknowledgement token from the received message to yield only the token to return to the caller.
				token = receivedMessage.Substring(ConfigurationManager.AppSettings["AcknowledgementKey"].Length);
				
				//Sets the authenticated flag to true
				authenticated = true;
			}
			else if(receivedMessage.StartsWith(ConfigurationManager.AppSettings["NegativeAcknowledgementKey"]))
			{

				#region DebugAndInfoLog
				if(_log.IsDebugEnabled)
					_log.Debug("User not authenticated: " + userID + ", message received from authentication server: " + receivedMessage);
				else if(_log.IsInfoEnabled)
					_log.Info("User not authenticated: " + userID);
				#endregion

			}
			else
			{

				#region WarnLog
				if(_log.IsWarnEnabled)
					_log.Warn("Format of message received from server not recognized: " + receivedMessage);
				#endregion

				throw new Exception("Authentication data coming from server is invalid.");
			}


			return authenticated;
		}

		/// <summary>
		/// The AuthenticateUserByToken method checks with the authentication server to ensure the user's token is active.  If it is active, the method returns true.  Typically the Authentication BLL is used 
		/// by the Security BLL, which handles security for all service applications.  
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="token"></param>
		/// <returns></returns>
		public static bool AuthenticateUserByToken(string userID, string token)
		{
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);
			#endregion

			//Sets the default return value to false
			bool authenticated = false;

			//Creates the authentication message the BLL will send to the authentication server
			byte[] bytesSent = CreateAuthenticationMessageByToken(token);

			//Sets the default received byte and message length
			byte[] bytesReceived = null;
			int readLength = 0;

			//Sends the message to the authentication server and gets the response and length
			SendMessage(bytesSent, out bytesReceived, out readLength);	
		
			//Strips the message received from the authentication server			
			string receivedMessage = StripReceivedMessage(bytesReceived, readLength);	
			
			//Throws an exception if the message format is not recognized
			if(receivedMessage.Length == 0)
				throw new Exception("The format of message being received from server is not valid.");					
				
			//If the acknowledgment token from the server is the same as the configured acknowledgement token within this BLL,
			//the users was successfully authenticated
			if(receivedMessage.Equals(ConfigurationManager.AppSettings["AcknowledgementKey"]))
			{
				#region DebugAndInfoLog
				if(_log.IsDebugEnabled)
					_log.Debug("User authenticated: " + userID);
				else if(_log.IsInfoEnabled)
					_log.Info("User authenticated: " + userID);
				#endregion

				//Sets the authenticated flag to true
				authenticated = true;
			}
			else
			{

				if(receivedMessage.Equals(ConfigurationManager.AppSettings["NegativeAcknowledgementKey"]))
				{
					#region DebugAndInfoAndExceptionLog
					if(_log.IsDebugEnabled)
						_log.Debug("User not authenticated: " + userID + ", message received from authentication server: " + receivedMessage);
					else if(_log.IsInfoEnabled)
						_log.Info("User not authenticated: " + userID);

					throw new Exception("User [" + userID + "] not authenticated.");
					#endregion
				}
				else
				{

					#region WarnAndExceptionLog
					if(_log.IsWarnEnabled)
						_log.Warn("Format of message received from server not recognized: " + receivedMessage);

					throw new Exception("Authentication data coming from server is invalid.");
					#endregion
				}

				
			}

			return authenticated;
		}

		/// <summary>
		/// The CreateAuthenticationMessageByToken method creates the authentication message byte array to be sent to the authentication server that contains the users token.
		/// </summary>
		/// <param name="token"></param>
		/// <returns></returns>
		private static byte[] CreateAuthenticationMessageByToken(string token)
		{
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);


			//Creates a string builder for building the actual message to send to the authentication server.
			StringBuilder message = new StringBuilder();
			
			//Appends the message start sequence to the message string
			message.Append(ConfigurationManager.AppSettings["MessageStartSequence"]);
			

			//Appends the token to the message string.
			message.Append(token);
			
			//Appends the message end sequence to the message string
			message.Append(ConfigurationManager.AppSettings["MessageEndSequence"]);

			//Converts the message to a byte array and returns it to the caller
			return Encoding.UTF8.GetBytes(message.ToString());
		}

		/// <summary>
		/// The CreateAuthenticationMessageByUser method creates the authentication message byte array built from the user id and password that is sent to the authentication server.
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		private static byte[] CreateAuthenticationMessageByUser(string userID, string password)
		{
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);


			//Creates a string builder for building the actual message to send to the authentication server.
			StringBuilder message = new StringBuilder();
			
			//Appends the message start sequence to the message string
			message.Append(ConfigurationManager.AppSettings["MessageStartSequence"]);
			

			//Appends the user id to the message string, followed by a comma character and the password.
			message.Append(userID);
			message.Append(",");
			message.Append(password);
			
			//Appends the message end sequence to the message string
			message.Append(ConfigurationManager.AppSettings["MessageEndSequence"]);

			//Converts the message to a byte array and returns it to the caller
			return Encoding.UTF8.GetBytes(message.ToString());
		}

		/// <summary>
		/// The StripReceivedMessage method takes the message received from the authentication server and removes all unnecessary data surrounding it.
		/// </summary>
		/// <param name="messageBytes"></param>
		/// <param name="messageLength"></param>
		/// <returns></returns>
		private static string StripReceivedMessage(byte[] messageBytes, int messageLength)
		{
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);


			//Converts the message bytes the authentication server tells the BLL it has received into a string.
			string message = Encoding.UTF8.GetString(messageBytes, 0, messageLength);		

			
			//If the message did not start with the message start string, return an empty string
			if(!message.StartsWith(ConfigurationManager.AppSettings["MessageStartSequence"]))
				return "";
			
			//Removes the message start sequence from the beginning of the message string.
			message = message.Remove(0, ConfigurationManager.AppSettings["MessageStartSequence"].Length);			

			
			//If the stripped message did not end with the message end string, return an empty string
			if(!message.EndsWith(ConfigurationManager.AppSettings["MessageEndSequence"]))
				return "";

			//Removes the message end sequence from the end of the message string.
			int removal = message.Length - ConfigurationManager.AppSettings["MessageEndSequence"].Length;
			message = message.Remove(removal, ConfigurationManager.AppSettings["MessageEndSequence"].Length);
			
			//Return the stripped string to the caller.
			return message;		
		}
	}
}
