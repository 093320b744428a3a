using System;
using System.Threading;

using BeldeLor.Visualization.fentaTecWorkstation.WindowsService.fentaTecAuditService;


namespace BeldeLor.Visualization.fentaTecWorkstation.AuditorRemoteClient
{
	public partial class AuditorClient
	{
		/// <summary>
		/// Sends the message to the service asynchronously and returns without waiting for it;
		/// WriteLogEntryCB records a refusal or failure in mstrAsyncFailure. That failure is handed
		/// to the next caller here: false with its text in strEx (and cleared), while this call's
		/// message is still sent.
		/// </summary>
		public bool WriteLogEntry(string strMessageXML, out string strEx)
		{
			strEx = null;
			bool bResult = true;

			Monitor.Enter(mAsyncFailureLock);
			try
			{
				if (mstrAsyncFailure.Length > 0)
				{
					strEx = mstrAsyncFailure;
					mstrAsyncFailure = String.Empty;
					bResult = false;
				}
			}
			finally
			{
				Monitor.Exit(mAsyncFailureLock);
			}

			try
			{
				// WriteLogEntryCB ends each call on mMsgDelegate, so the delegate is made again
				// only when Initialize has set a new mAuditor.
				if (null == mMsgDelegate || !Object.ReferenceEquals(mMsgDelegate.Target, mAuditor))
				{
					mMsgDelegate = new WriteLogEntryDelegate(mAuditor.WriteLogEntry);
				}

				mMsgDelegate.BeginInvoke(strMessageXML, new AsyncCallback(WriteLogEntryCB), null);
			} catch (Exception ex)
			{
				strEx = "AuditorRemoteClient.WriteLogEntry --> " + ex.Message;
				return false;
			}

			return bResult;
		}
	}
}
