// Stand-in for SQL Server: a TDS 7.4 listener, just enough for Mono's SqlClient, that hands every
// call on to MariaDB. This file starts the listener on 127.0.0.1 at the port given as the first
// argument and serves each client connection on its own thread (TdsSession.cs).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BeldeLor.Stubs.SqlServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				Thread thread = new Thread(() => new TdsSession(client).Run());
				thread.IsBackground = true;
				thread.Start();
			}
		}
	}
}
