/*
 * Filters and prefixes the program's log lines before passing them to
 * FentaTecCommonWrapper.FentaTecLogManaged. SetLogLevel sets one static threshold that Warning and
 * Debug compare against. Error, Info and Exception ignore the threshold and always write.
 */
namespace belriNix
{
    using System;

    internal class Log
    {
        /// <summary>
        /// Default threshold; it suppresses Warning and Debug output until SetLogLevel raises it.
        /// </summary>
        private static XmppLogLevel logLevel = XmppLogLevel.XmppLogLevelError;

        public static void SetLogLevel(string level)
        {
            // Matches are exact and case-sensitive; any other string, including "Error" and
            // "Info", resets the threshold to Error.
            if (level == "Profile")
            {
                logLevel = XmppLogLevel.XmppLogLevelProfile;
            }
            else if (level == "Warning")
            {
                logLevel = XmppLogLevel.XmppLogLevelWarning;
            }
            else if (level == "Debug")
            {
                logLevel = XmppLogLevel.XmppLogLevelDebug;
            }
            else if (level == "Trace")
            {
                logLevel = XmppLogLevel.XmppLogLevelTrace;
            }
            else
            {
                logLevel = XmppLogLevel.XmppLogLevelError;
            }
        }

        private static void Write(string message, params object[] p)
        {
            // The message is a format string only when arguments are given, so literal braces in
            // logged text such as XML or IDs are written as they are.
            string line = "(GUI) " + (p.Length == 0 ? message : string.Format(message, p));
            // Every line goes out with the same fixed 0x10 value, whichever method produced it.
            FentaTecCommonWrapper.FentaTecLogManaged(line, 0x10);
        }

        public static void Exception(Exception ex)
        {
            // Message and stack trace go through Error with no format arguments, so they are
            // logged at every level.
            Error("Ex: " + ex.Message + "\n  Stack Trace:\n" + ex.StackTrace);
        }

        public static void Error(string message, params object[] p)
        {
            Write("Error: " + message, p);
        }

        public static void Warning(string message, params object[] p)
        {
            if (logLevel >= XmppLogLevel.XmppLogLevelWarning)
            {
                Write("Warning: " + message, p);
            }
        }

        public static void Info(string message, params object[] p)
        {
            Write("Info: " + message, p);
        }

        public static void Debug(string message, params object[] p)
        {
            if (logLevel >= XmppLogLevel.XmppLogLevelDebug)
            {
                Write("Debug: " + message, p);
            }
        }

        /// <summary>
        /// Order matters because the checks use &gt;=. Warning output appears at Warning, Debug,
        /// Profile and Trace, and Debug output at Debug, Profile and Trace; SetLogLevel never
        /// selects Info.
        /// </summary>
        private enum XmppLogLevel
        {
            XmppLogLevelInfo,
            XmppLogLevelError,
            XmppLogLevelWarning,
            XmppLogLevelDebug,
            XmppLogLevelProfile,
            XmppLogLevelTrace
        }
    }
}
