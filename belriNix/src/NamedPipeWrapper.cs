using System.Runtime.InteropServices;
using System;
using Microsoft.Win32.SafeHandles;


namespace belriNix
{
    /// <summary>
    /// Declarations of the kernel32 named-pipe calls. Every handle is wrapped in a SafeFileHandle,
    /// so the runtime can also release it when the wrapper is disposed or finalized.
    /// </summary>
    internal class NamedPipeWrapper
    {
        // This method creates an instance of a named pipe and returns
        // a SafeFileHandle (handle) to it.
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern SafeFileHandle CreateNamedPipe(
           String pipeName,               // name of the pipe
           UInt32 dwOpenMode,             // 1. pipe open mode
           UInt32 dwPipeMode,             // 2. pipe-specific modes
           UInt32 nMaxInstances,          // 3. maximum number of instances
           UInt32 nOutBufferSize,         // 4. output buffer size
           UInt32 nInBufferSize,          // 5. input buffer size
           UInt32 nDefaultTimeOut,        // 6. time-out interval
           IntPtr lpSecurityAttributes
        );


        // This method makes the server side of the named pipe listen for
        // incomming connections
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int ConnectNamedPipe(
           SafeFileHandle hNamedPipe,    // the handle returned by CreateNamedPipe
           IntPtr lpOverlapped           // should be zero; we use only synchronous pipes
        );

        // This method connects the client side to a named pipe.
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern SafeFileHandle CreateFile(
    String pipeName,           // the name of the pipe
    UInt32 dwDesiredAccess,    // open the pipe for reading and/or writing
    UInt32 dwShareMode,        // allow other processes to open the pipe
    IntPtr lpSecurityAttributes,// use right ACLs if the server end runs under another ID
    UInt32 dwCreationDisposition, // we want to open an existing pipe
    UInt32 dwFlagsAndAttributes,// no get/set/extended attributes, we'll skip this...
    IntPtr hTemplate);       // won't be using an existing file. we're just reading off of a pipe

        // This method reads a message off a named pipe
        [DllImport("kernel32.dll")]
        public static extern bool ReadFile(
        SafeFileHandle hFile,             // the handle to the pipe
        Byte[] lpBuffer,              // where to put the bytes we're reading
        UInt32 nNumberOfBytesToRead,  // buffer size
        out UInt32 lpNumberOfBytesRead, // number of bytes we've read
        IntPtr lpOverlapped              // should be zero
        );

        // This method writes a message to a named pipe
        [DllImport("kernel32.dll")]
        public static extern bool WriteFile(
            SafeFileHandle hFile,             // the handle to the pipe
            Byte[] lpBuffer,              // a pointer to what we want to write
            UInt32 nNumberOfBytesToWrite, // how much data we want to write
            out UInt32 lpNumberOfBytesWritten, // if successful, a pointer to how much we wrote
            IntPtr lpOverlapped              // should be zero
            );

        // This method closes a HANDLE object
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern Int32 CloseHandle(SafeFileHandle hNamedPipe);


        // This method prevents applications from waiting indefinitly while trying
        // to connect to pipes that are busy
        [DllImport("kernel32.dll")]
        public static extern bool WaitNamedPipe(string pipeName, uint timeout);

        /// <summary>
        /// This forces the client end of a server pipe instance closed. The same server handle can
        /// then wait again in ConnectNamedPipe for the next client without creating a new instance.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool DisconnectNamedPipe(SafeFileHandle hNamedPipe);

        // This method gets the last error code.
        [DllImport("kernel32.dll")]
        public static extern UInt32 GetLastError();
    }
}
