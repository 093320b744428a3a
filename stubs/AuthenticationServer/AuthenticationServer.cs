// Stand-in for the authentication server (a sign-in service) that AuthenticationBLL (008) asks
// over TCP. It listens on AuthenticationServerIP:AuthenticationServerPort and speaks the framing
// set in the same appSettings (MessageStartSequence, MessageEndSequence, AcknowledgementKey,
// NegativeAcknowledgementKey), read from the config file it is given (the web services'
// web.config). A framed "user,password" that matches a line of the users file is answered with
// the acknowledgement and a new token; a framed token that this server issued is answered with
// the acknowledgement alone; anything else gets the negative acknowledgement.
//
// Usage: mono AuthenticationServer.exe <config file> <users file>
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AuthenticationServer
{
    public static class Program
    {
        private static string _start, _end, _ack, _nak;
        private static readonly Dictionary<string, string> _users = new Dictionary<string, string>();
        private static readonly HashSet<string> _tokens = new HashSet<string>();

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: AuthenticationServer.exe <config file> <users file>");
                return 2;
            }

            KeyValueConfigurationCollection settings = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = args[0] }, ConfigurationUserLevel.None).AppSettings.Settings;
            _start = settings["MessageStartSequence"].Value;
            _end = settings["MessageEndSequence"].Value;
            _ack = settings["AcknowledgementKey"].Value;
            _nak = settings["NegativeAcknowledgementKey"].Value;

            foreach (string line in File.ReadAllLines(args[1]))
            {
                int comma = line.IndexOf(',');
                if (line.StartsWith("#") || comma <= 0)
                    continue;
                _users[line.Substring(0, comma).Trim()] = line.Substring(comma + 1).Trim();
            }

            TcpListener listener = new TcpListener(IPAddress.Parse(settings["AuthenticationServerIP"].Value),
                Convert.ToInt32(settings["AuthenticationServerPort"].Value));
            listener.Start();
            Console.WriteLine("Authentication server stand-in listening on " + listener.LocalEndpoint + " with " + _users.Count + " users");

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = 10000;
                    string request = ReadMessage(stream);
                    if (request.Length == 0)
                        return;
                    byte[] reply = Encoding.UTF8.GetBytes(_start + Answer(request) + _end);
                    stream.Write(reply, 0, reply.Length);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Connection failed: " + ex.Message);
                }
            }
        }

        // Reads until the end sequence arrives, the peer stops sending, or 4 KB have come.
        private static string ReadMessage(NetworkStream stream)
        {
            MemoryStream received = new MemoryStream();
            byte[] buffer = new byte[1024];
            string text = "";
            while (!text.EndsWith(_end) && received.Length < 4096)
            {
                int read = stream.Read(buffer, 0, buffer.Length);
                if (read == 0)
                    break;
                received.Write(buffer, 0, read);
                text = Encoding.UTF8.GetString(received.ToArray());
            }
            return text;
        }

        private static string Answer(string request)
        {
            if (!request.StartsWith(_start) || !request.EndsWith(_end) || request.Length < _start.Length + _end.Length)
            {
                Console.WriteLine("Refused: message not framed");
                return _nak;
            }
            string body = request.Substring(_start.Length, request.Length - _start.Length - _end.Length);

            int comma = body.IndexOf(',');
            lock (_tokens)
            {
                if (comma >= 0)
                {
                    string user = body.Substring(0, comma);
                    string password;
                    if (_users.TryGetValue(user, out password) && password == body.Substring(comma + 1))
                    {
                        string token = Guid.NewGuid().ToString("N");
                        _tokens.Add(token);
                        Console.WriteLine("Signed in: " + user);
                        return _ack + token;
                    }
                    Console.WriteLine("Refused: user " + user);
                    return _nak;
                }
                Console.WriteLine(_tokens.Contains(body) ? "Token accepted" : "Token refused");
                return _tokens.Contains(body) ? _ack : _nak;
            }
        }
    }
}
