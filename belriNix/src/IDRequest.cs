/*
 * Keeps pending ID requests in one static table keyed by ID, so that a later response can recover
 * the nick and access level that were asked for. AddIdRequest stores an entry and GetIdRequest
 * takes it out again. Both work under one shared lock, and both log errors instead of throwing.
 */
namespace belriNix
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    internal class IdRequestCollection
    {
        /// <summary>
        /// GetIdRequest takes the writer lock too, because it removes whatever it reads.
        /// </summary>
        private static ReaderWriterLock RecordLock = new ReaderWriterLock();
        private static Dictionary<string, IdRequestData> Records = new Dictionary<string, IdRequestData>();

        public static void AddIdRequest(string id, string nick, string accessLevel)
        {
            Log.Debug("IdRequestCollection.AddIdRequest(" + id + "," + nick + "," + accessLevel + ")");
            try
            {
                IdRequestData data = new IdRequestData();
                data.ID = id;
                data.Nick = nick;
                data.AccessLevel = accessLevel;
                // Waits up to 10000 milliseconds; on timeout the exception skips the inner try, so
                // no release is attempted and nothing is stored.
                RecordLock.AcquireWriterLock(0x2710);
                try
                {
                    // A second request with an ID that is already pending throws here, is logged,
                    // and leaves the first entry in place.
                    Records.Add(id, data);
                }
                finally
                {
                    RecordLock.ReleaseWriterLock();
                }
            }
            catch (Exception exception)
            {
                Log.Exception(exception);
            }
        }

        public static IdRequestData GetIdRequest(string id)
        {
            Log.Debug("IdRequestCollection.GetIdRequest(" + id + ")");
            IdRequestData data = null;
            try
            {
                RecordLock.AcquireWriterLock(0x2710);
                try
                {
                    // Look-up and removal happen under the same lock, so each stored request is
                    // handed out at most once; a missing ID or any failure returns null.
                    if (Records.ContainsKey(id))
                    {
                        data = Records[id];
                        Records.Remove(id);
                    }
                }
                finally
                {
                    RecordLock.ReleaseWriterLock();
                }
            }
            catch (Exception exception)
            {
                Log.Exception(exception);
            }
            return data;
        }
    }

    internal class IdRequestData
    {
        public string ID;
        public string Nick;
        public string AccessLevel;
    }
}
