using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.Win32.SafeHandles;

namespace belriNix
{
	/// <summary>
	/// Talks to the service over two pipes: Send queues a message for the service's pipe, and the
	/// receive thread reads the service's messages on the program's own pipe and hands each on.
	/// A message is one connection: the sender connects, writes UTF-8 XML and closes.
	/// </summary>
	public static class NamedPipeManager
	{
		private const string ServicePipeName = @"\\.\pipe\fentaTecXmppService";
		private const string GuiPipeName = @"\\.\pipe\fentaTecXmppGUI";

		private const UInt32 PIPE_ACCESS_INBOUND = 0x00000001;
		private const UInt32 PIPE_TYPE_BYTE = 0x00000000;
		private const UInt32 PIPE_WAIT = 0x00000000;
		private const UInt32 PIPE_UNLIMITED_INSTANCES = 255;
		private const UInt32 GENERIC_WRITE = 0x40000000;
		private const UInt32 OPEN_EXISTING = 3;
		private const UInt32 ERROR_PIPE_CONNECTED = 535;
		private const UInt32 BufferSize = 4096;
		private const UInt32 TimeoutMilliseconds = 1000;

		private static Queue<NamedPipeQueuedMessage> SendQueue = new Queue<NamedPipeQueuedMessage>();
		private static SafeFileHandle ReceivePipe;
		private static volatile bool Stopping;

		/// <summary>
		/// Starts the send and receive threads. Messages sent before this wait in the queue.
		/// </summary>
		public static void Start()
		{
			Thread sendThread = new Thread(new ThreadStart(SendThread));
			sendThread.IsBackground = true;
			sendThread.Start();

			Thread receiveThread = new Thread(new ThreadStart(ReceiveThread));
			receiveThread.IsBackground = true;
			receiveThread.Start();
		}

		/// <summary>
		/// Closes the program's pipe. The receive thread waits for the service in a native call,
		/// which the runtime does not end when the program exits; closing the pipe ends it.
		/// </summary>
		public static void Stop()
		{
			Stopping = true;
			if (ReceivePipe != null && !ReceivePipe.IsInvalid)
			{
				NamedPipeWrapper.CloseHandle(ReceivePipe);
				ReceivePipe.SetHandleAsInvalid();
			}
		}

		/// <summary>
		/// Returns at once; the send thread delivers the messages in order.
		/// </summary>
		public static void Send(string message)
		{
			lock(SendQueue)
			{
				SendQueue.Enqueue(new NamedPipeQueuedMessage(message));
				Monitor.Pulse(SendQueue);
			}
		}

		private static void SendThread()
		{
			while (true)
			{
				NamedPipeQueuedMessage queued;
				lock(SendQueue)
				{
					while (SendQueue.Count == 0)
						Monitor.Wait(SendQueue);
					queued = SendQueue.Dequeue();
				}

				WriteMessage(queued.message);
			}
		}

		/// <summary>
		/// A message the service cannot take (not running, or busy past the timeout) is dropped.
		/// </summary>
		private static void WriteMessage(string message)
		{
			try
			{
				SafeFileHandle pipe = NamedPipeWrapper.CreateFile(ServicePipeName, GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
				if (pipe.IsInvalid && NamedPipeWrapper.WaitNamedPipe(ServicePipeName, TimeoutMilliseconds))
					pipe = NamedPipeWrapper.CreateFile(ServicePipeName, GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);

				if (pipe.IsInvalid)
				{
					// The message itself is not logged: it can carry the account's password.
					Log.Debug("Service pipe not available, message dropped.");
					return;
				}

				try
				{
					byte[] bytes = Encoding.UTF8.GetBytes(message);
					UInt32 written;
					if (!NamedPipeWrapper.WriteFile(pipe, bytes, (UInt32)bytes.Length, out written, IntPtr.Zero))
						Log.Warning("Unable to write to the service pipe.");
				}
				finally
				{
					// Closed through the same library that opened it; the SafeFileHandle must not
					// close it a second time.
					NamedPipeWrapper.CloseHandle(pipe);
					pipe.SetHandleAsInvalid();
				}
			}
			catch(Exception e)
			{
				Log.Exception(e);
			}
		}

		private static void ReceiveThread()
		{
			try
			{
				SafeFileHandle pipe = NamedPipeWrapper.CreateNamedPipe(GuiPipeName, PIPE_ACCESS_INBOUND, PIPE_TYPE_BYTE | PIPE_WAIT,
					PIPE_UNLIMITED_INSTANCES, BufferSize, BufferSize, TimeoutMilliseconds, IntPtr.Zero);
				ReceivePipe = pipe;
				if (pipe.IsInvalid)
				{
					Log.Error("Unable to create the pipe " + GuiPipeName + ", error " + NamedPipeWrapper.GetLastError());
					return;
				}

				byte[] buffer = new byte[BufferSize];
				while (!Stopping)
				{
					if (NamedPipeWrapper.ConnectNamedPipe(pipe, IntPtr.Zero) == 0 &&
						NamedPipeWrapper.GetLastError() != ERROR_PIPE_CONNECTED)
					{
						Thread.Sleep(100);
						continue;
					}

					MemoryStream received = new MemoryStream();
					UInt32 read;
					while (NamedPipeWrapper.ReadFile(pipe, buffer, BufferSize, out read, IntPtr.Zero) && read > 0)
						received.Write(buffer, 0, (int)read);

					NamedPipeWrapper.DisconnectNamedPipe(pipe);

					HandleMessage(Encoding.UTF8.GetString(received.ToArray()));
				}
			}
			catch(Exception e)
			{
				Log.Exception(e);
			}
		}

		/// <summary>
		/// A reply to a pending request goes to its callback; otherwise the first element names
		/// the message.
		/// </summary>
		private static void HandleMessage(string message)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(message);
				XmlNode messageNode = doc.DocumentElement;

				if (NamedPipeRequest.InvokeCallback(messageNode) || messageNode.FirstChild == null)
					return;

				if (messageNode.FirstChild.Name == "Presence")
					RosterManager.HandlePressenceMessage(messageNode.FirstChild);
				else if (messageNode.FirstChild.Name == "Register")
					IDResponse.HandleRegisterResponse(messageNode.FirstChild);
				else
					Log.Warning("Unknown pipe message: " + message);
			}
			catch(Exception e)
			{
				Log.Exception(e);
			}
		}
	}

	/// <summary>
	/// Requests waiting for their reply, by message id. GetMessage takes the request out, so each
	/// reply is handled once.
	/// </summary>
	internal static class NamedPipeMessageCollection
	{
		private static Dictionary<string, NamedPipeRequest> Messages = new Dictionary<string, NamedPipeRequest>();

		public static void AddMessage(string messageId, NamedPipeRequest request)
		{
			lock(Messages)
			{
				Messages[messageId] = request;
			}
		}

		public static bool MessageExists(string messageId)
		{
			lock(Messages)
			{
				return Messages.ContainsKey(messageId);
			}
		}

		public static NamedPipeRequest GetMessage(string messageId)
		{
			lock(Messages)
			{
				NamedPipeRequest request = null;
				if (Messages.TryGetValue(messageId, out request))
					Messages.Remove(messageId);
				return request;
			}
		}
	}
}
