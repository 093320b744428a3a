using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

using BeldeLor.Visualization.fentaTecWorkstation.WindowsService.fentaTecAuditService;


namespace BeldeLor.Visualization.fentaTecWorkstation.AuditorRemoteClient
{
	/// <summary>
	/// Summary description for viewerAuditorClient.
	/// </summary>
	[Guid("44E84382-808A-42aa-A78A-90845229410C")]
	public partial class AuditorClient : IAuditorClient
	{
		IAuditor					mAuditor = null;
		TcpClientChannel			mAsynchChannel = null;
		WriteLogEntryDelegate		mMsgDelegate = null;

		// problems with the asynchronous channel (that waits for callback) SHOULD be kept separate from
		// the synchronous channel (constructed via attribute in module-info.cs).  This way communication
		// with the callback server will not slow down operation of the viewer.
		// See http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dnaddnet/html/remotingvsweb.asp#remotingvsweb_topic11
		string						mstrAsyncFailure = String.Empty;
		/// <summary>
		/// Guards mstrAsyncFailure, which completion callbacks write from thread-pool threads while
		/// other members may read it.
		/// </summary>
		readonly object				mAsyncFailureLock = new object();

		public AuditorClient()
		{
		}

		public bool Initialize(string strURI, out string strEx)
		{
			strEx = null;

			try
			{
				InitializeAsynchChannel();

				mAuditor = null;		// release previously held reference

				// Activator.GetObject only builds a proxy without contacting the server, so an
				// unreachable service shows up on the first call, not here.
				mAuditor = (IAuditor)
					Activator.GetObject(typeof(IAuditor), strURI);

				return true;
			} catch (Exception ex)
			{
				// Exceptions are not rethrown; the caller gets false and this text, prefixed with
				// the method name.
				strEx = "AuditorRemoteClient.Initialize --> " + ex.Message;
				return false;
			}
		}

		private void InitializeAsynchChannel()
		{
			try
			{
				/*
				 * Registration of a channel twice will generate an exception
				 * 
				 * EX:	RemotingException
				 * =====
				 * EX.Message:	Channel object is already registered.
				 * 
				 * http://www.eggheadcafe.com/ng/dotnet/2043360/channel-object-is-already-registered.aspx
				 *		"Perhaps the registration code is being called again and 
				 *		 again happens when using Application.Restart or during 
				 *		 an update.  Make sure the registration code is run 
				 *		 only once."
				 * 
				 */

				if (null == mAsynchChannel)		// register channel only once
				{
					mAsynchChannel = new TcpClientChannel();
					ChannelServices.RegisterChannel(mAsynchChannel, false);
				}
			} catch
			{
				// Clearing the field lets a later Initialize try to create and register a fresh
				// channel.
				mAsynchChannel = null;
				throw;
			}
		}

		public void WriteLogEntryCB(IAsyncResult ar)
		{
			try
			{
				// Entered inside the try, so if Enter itself throws, the finally calls Exit on a
				// lock this thread does not hold.
				Monitor.Enter(mAsyncFailureLock);
				
				// Call EndInvoke to save the results.
				if (!mMsgDelegate.EndInvoke(ar))
				{
					// Only the latest failure is kept; a later failure overwrites an earlier one.
					mstrAsyncFailure = "AuditorRemoteClient.WriteLogEntryCB --> " +
							"mMsgDelegate.EndInvoke(ar) failed";
				}
			}
			catch (Exception ex)
			{
				mstrAsyncFailure = "AuditorRemoteClient.WriteLogEntryCB --> " +
						ex.Message;
			}
			finally
			{
				Monitor.Exit(mAsyncFailureLock);
			}
		}

		#region Nested type: WriteLogEntryDelegate
		/// <summary>
		/// Declare WriteLogEntry asynchronous delegate.
		/// </summary>
		private delegate bool WriteLogEntryDelegate(string messageXML);
		#endregion
	}
}
