/*
 * Exposes an ANSI logging entry point of a native library to managed code.
 */
using System.Runtime.InteropServices;

namespace belriNix
{
	class FentaTecCommonWrapper
	{
		[DllImport( "efCommon.dll", CharSet=CharSet.Ansi )]
		public static extern void FentaTecLogManaged(string message, int nType);
	}
}
