/*
 * Tests AuthenticationBLL against a one-shot TCP server. The server listens on the configured
 * address and captures the single framed request the call sends. It then answers with a reply the
 * test writes itself. User-and-password answers, token answers and an answer without framing are
 * each checked against the returned value, the token, and any exception message.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BeldeLor.VisualizationServices.BLL.Authentication;
using Xunit;

namespace BeldeLor.Tests.Soap
{
    /// <summary>
    /// AuthenticationBLL's handling of the authentication server's answers, against a throwaway server
    /// on the AuthenticationServerIP/Port of the tests' App.config that records one request and sends
    /// the given reply.
    /// </summary>
    public class AuthenticationBLLTests
    {
        /// <summary>
        /// The start and end sequences are read from App.config. Every request must be wrapped in
        /// them, and every reply the tests frame uses them too.
        /// </summary>
        private static readonly string Start = ConfigurationManager.AppSettings["MessageStartSequence"];
        private static readonly string End = ConfigurationManager.AppSettings["MessageEndSequence"];

        /// <summary>
        /// The listener starts before the call, so the client's connect finds it. The server reads
        /// 1024-byte chunks until the text ends with the end sequence, then writes the reply as
        /// given with no framing added. The call runs on the test thread and the server gets ten
        /// seconds to finish. The finally block frees the port even when an assertion fails.
        /// </summary>
        private static string Exchange(string reply, Action call)
        {
            TcpListener listener = new TcpListener(IPAddress.Parse(ConfigurationManager.AppSettings["AuthenticationServerIP"]),
                Convert.ToInt32(ConfigurationManager.AppSettings["AuthenticationServerPort"]));
            listener.Start();
            try
            {
                Task<string> server = Task.Run(() =>
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        byte[] buffer = new byte[1024];
                        string request = "";
                        while (!request.EndsWith(End))
                            request += Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                        byte[] bytes = Encoding.UTF8.GetBytes(reply);
                        stream.Write(bytes, 0, bytes.Length);
                        return request;
                    }
                });
                call();
                Assert.True(server.Wait(10000));
                return server.Result;
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// An ACK with a token after it authenticates and hands back that token. NAK fails quietly
        /// with an empty token. Any other answer throws.
        /// </summary>
        [Theory]
        [InlineData("ACKtoken42", true, "token42", null)]
        [InlineData("NAK", false, "", null)]
        [InlineData("HELLO", false, "", "Authentication data coming from server is invalid.")]
        public void UserAndPasswordAnswers(string answer, bool authenticated, string expectedToken, string error)
        {
            bool result = false;
            string token = null;
            Exception thrown = null;

            string request = Exchange(Start + answer + End, () =>
            {
                try { result = AuthenticationBLL.AuthenticateUser("radiologist", "xray2024", out token); }
                catch (Exception ex) { thrown = ex; }
            });

            // The user name and password are sent joined by a comma inside one frame.
            Assert.Equal(Start + "radiologist,xray2024" + End, request);
            Assert.Equal(error, thrown?.Message);
            Assert.Equal(authenticated, result);
            Assert.Equal(expectedToken, token);
        }

        /// <summary>
        /// For a token check, a bare ACK is the only success. NAK throws with the user's name, and
        /// an ACK followed by extra text is refused as invalid.
        /// </summary>
        [Theory]
        [InlineData("ACK", null)]
        [InlineData("NAK", "User [radiologist] not authenticated.")]
        [InlineData("ACKtoken42", "Authentication data coming from server is invalid.")]
        public void TokenAnswers(string answer, string error)
        {
            bool result = false;
            Exception thrown = null;

            string request = Exchange(Start + answer + End, () =>
            {
                try { result = AuthenticationBLL.AuthenticateUserByToken("radiologist", "token42"); }
                catch (Exception ex) { thrown = ex; }
            });

            // Only the token is sent, without the user name.
            Assert.Equal(Start + "token42" + End, request);
            Assert.Equal(error, thrown?.Message);
            // The call returns true exactly in the case that raises no exception.
            Assert.Equal(error == null, result);
        }

        [Fact]
        public void AnUnframedAnswerIsRefused()
        {
            string token = null;
            Exception thrown = null;

            // The reply lacks the start and end sequences, so it is refused as badly formatted
            // rather than read as an ACK.
            Exchange("ACKtoken42", () =>
            {
                try { AuthenticationBLL.AuthenticateUser("radiologist", "xray2024", out token); }
                catch (Exception ex) { thrown = ex; }
            });

            Assert.Equal("The format of message being received from server is not valid.", thrown?.Message);
        }
    }
}
