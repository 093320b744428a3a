/*
 * This is an end-to-end test of the audit service. A client runs in its own AppDomain and connects
 * to the running service. The test writes twenty messages and polls the day's files until each one
 * appears. It then sends a malformed message and checks how its asynchronous refusal is reported.
 */
using System;
using System.Threading;
using System.Xml;
using Xunit;

namespace BeldeLor.Tests.Auditor
{
    /// <summary>
    /// Job 8: audit messages written through AuditorClient to the service that efAuditorService/start.sh
    /// runs.
    /// </summary>
    public class AuditorJobTests
    {
        private static string Message(string id)
        {
            // Ids are GUIDs in "N" form, which are plain hex, so they fit inside the quoted XPath
            // predicate in WaitForMessage.
            return "<AuditMessage Id=\"" + id + "\" User=\"jdoe\">Study 1.2.3 opened</AuditMessage>";
        }

        private static XmlElement WaitForMessage(string id)
        {
            // The loop polls up to 100 times with 100 ms pauses, about ten seconds in all, and
            // then gives null so that the assertion fails.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    foreach (XmlDocument file in AuditorService.DaysFiles())
                    {
                        // A message only counts when it is a direct child of the root Audit
                        // element.
                        XmlElement message = (XmlElement)file.SelectSingleNode("/Audit/AuditMessage[@Id='" + id + "']");
                        if (message != null)
                            return message;
                    }
                }
                catch (XmlException)
                {
                    // read while the service was rewriting the file's end
                }
                Thread.Sleep(100);
            }
            return null;
        }

        [Fact]
        public void MessagesLandInsideAuditInTheDaysFileAndAnInvalidOneIsRefused()
        {
            AppDomain domain;
            AuditorClientHost client = AuditorClientHost.Create(out domain);
            try
            {
                string strEx;
                string second = Guid.NewGuid().ToString("N");
                string[] first = new string[20];
                // strEx is passed as the assertion message, so a failure shows the client's error
                // text.
                Assert.True(client.Initialize(AuditorService.Uri, out strEx), strEx);

                // Written back to back, the messages reach the service on several threads at once.
                for (int i = 0; i < first.Length; i++)
                {
                    first[i] = Guid.NewGuid().ToString("N");
                    Assert.True(client.WriteLogEntry(Message(first[i]), out strEx), strEx);
                }
                foreach (string id in first)
                    Assert.NotNull(WaitForMessage(id));

                // The write is asynchronous: the refusal comes back with the next write.
                Assert.True(client.WriteLogEntry("<AuditMessage Id=\"refused\">unclosed", out strEx), strEx);
                // WaitForAsyncFailure waits for the callback's failure text from the malformed
                // write.
                Assert.Equal("AuditorRemoteClient.WriteLogEntryCB --> mMsgDelegate.EndInvoke(ar) failed", client.WaitForAsyncFailure());
                // The refusal is reported on this following write, which returns false and carries
                // the same text.
                Assert.False(client.WriteLogEntry(Message(second), out strEx));
                Assert.Equal("AuditorRemoteClient.WriteLogEntryCB --> mMsgDelegate.EndInvoke(ar) failed", strEx);

                // The write that reported the refusal must still deliver its own message.
                XmlElement landed = WaitForMessage(second);
                Assert.NotNull(landed);
                Assert.Equal("Study 1.2.3 opened", landed.InnerText);
            }
            finally
            {
                // This runs in finally, so the client's domain is unloaded even when an assertion
                // throws.
                AppDomain.Unload(domain);
            }
        }
    }
}
