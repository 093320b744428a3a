// Stand-in for the native XMPP service (fentaTecXmppService.exe): the kernel32 pipe calls it
// makes, served on Linux by the libkernel32.so stand-in (stubs/kernel32) beside this exe, and the
// efCommon logger, served by libefCommon.so (stubs/efCommon).
using System;
using System.Runtime.InteropServices;

namespace fentaTecXmppService
{
	internal static class PipeCalls
	{
		public const uint PIPE_ACCESS_INBOUND = 0x00000001;
		public const uint PIPE_TYPE_MESSAGE = 0x00000004;
		public const uint PIPE_READMODE_MESSAGE = 0x00000002;
		public const uint PIPE_UNLIMITED_INSTANCES = 255;
		public const uint GENERIC_WRITE = 0x40000000;
		public const uint OPEN_EXISTING = 3;
		public const uint ERROR_MORE_DATA = 234;
		public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

		[DllImport("kernel32.dll")]
		public static extern IntPtr CreateNamedPipe(string pipeName, uint openMode, uint pipeMode, uint maxInstances,
			uint outBufferSize, uint inBufferSize, uint defaultTimeOut, IntPtr securityAttributes);

		[DllImport("kernel32.dll")]
		public static extern int ConnectNamedPipe(IntPtr namedPipe, IntPtr overlapped);

		[DllImport("kernel32.dll")]
		public static extern IntPtr CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes,
			uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

		[DllImport("kernel32.dll")]
		public static extern bool ReadFile(IntPtr file, byte[] buffer, uint numberOfBytesToRead, out uint numberOfBytesRead, IntPtr overlapped);

		[DllImport("kernel32.dll")]
		public static extern bool WriteFile(IntPtr file, byte[] buffer, uint numberOfBytesToWrite, out uint numberOfBytesWritten, IntPtr overlapped);

		[DllImport("kernel32.dll")]
		public static extern bool DisconnectNamedPipe(IntPtr namedPipe);

		[DllImport("kernel32.dll")]
		public static extern int CloseHandle(IntPtr handle);

		[DllImport("kernel32.dll")]
		public static extern uint GetLastError();

		[DllImport("efCommon.dll", CharSet = CharSet.Ansi)]
		public static extern void FentaTecLogManaged(string message, int type);
	}
}
