/*
 * Static logging helpers: every Log overload turns an owner object or an exception into strings
 * and ends in one writer that sends a bracketed line to the Android log. Output is gated by the
 * shared static log_level, and values of 0 or below make each writer return at once. A failed
 * write drops the level to 0, and Close does the same, which silences every later Log call.
 * ErrorLog and SendExceptionError build a multi-line report from two texts and up to three levels
 * of nested exceptions; the second also passes it to an e-mail send and reports the outcome as a
 * bool.
 */
using System;


using GALRALIX.Lib.Adjunct;

namespace GALRALIX.Lib.Utils
{
    public class DSLog
    {
        /// <summary>
        /// Message levels for the type argument of Log: 1 information, 2 warning, 3 error.
        /// </summary>
        public static class LogFilter
        {
            public const int Low = 1;
        }

        public static class LogType
        {
            public const int Warning = 2;
        }

        public static class LOG_LEVEL
        {
            public const int LOG_DEBUG = 1;
        }

        public static string LogFile = "";
        /// <summary>
        /// Shared gate for every Log overload. GetLogLevel reads it, and both Close and a failed
        /// platform write reset it to 0.
        /// </summary>
        static private int log_level = 0;
        static System.IO.Stream ifs = null;

        public static DSStringBuilder ErrorLogData = "";

        public static void DebugLog(string s, Exception e = null)
        {
        }

        public static void SetLogLevel(int ll, string ps)
        {
        }

        public static int GetLogLevel()
        {
            return log_level;
        }

        public static void Close()
        {
            log_level = 0;
        }

        /// <summary>
        /// Flattens the exception into one string: its ToString, a colon and its stack trace, then
        /// the same for one inner exception. Deeper inner exceptions appear only as far as ToString
        /// itself includes them. The result is passed to the string overload as the fourth field.
        /// </summary>
        public static void Log(int type, string s, string s1, Exception e)
        {
            string s2 = "";
            if (e != null)
            {
                s2 = s2 + "Exception:" + e + ":" + e.StackTrace;
                if (e.InnerException != null)
                {
                    s2 = s2 + "\nInnerException:" + e.InnerException + ":" + e.InnerException.StackTrace;
                }
            }
            Log(type, s, s1, s2);
        }

        public static void Log(int type, string s, string s1 = "", string s2 = "")
        {
            // The level is checked before any formatting, so a disabled log builds no strings and
            // reads no clock.
            if (log_level <= 0) return;

            try
            {
                // Line layout is [timestamp, milliseconds, DSDateTime.NowTicks
                // value][type][s][s1][s2]. The "u" pattern stops at whole seconds, so milliseconds
                // are appended as a separate field.
                Android.Util.Log.Info("Lorbelor", "[" + DateTime.Now.ToString("u") + "," + DateTime.Now.Millisecond.ToString() + "," + DSDateTime.NowTicks().ToString() + "][" + type.ToString() + "][" + s + "][" + s1 + "][" + s2 + "]");
            }
            catch (Exception)
            {
                // A throwing platform call switches logging off instead of throwing, so callers
                // never see an exception from logging.
                log_level = 0;
            }
        }

        /// <summary>
        /// The owner object is logged by its type name.
        /// </summary>
        public static void Log(int type, object owner, string s1, string s2 = "")
        {
            // A null owner logs an empty source field instead of throwing.
            Log(type, owner?.GetType().FullName ?? "", s1, s2);
        }

        public static void Log(int type, object owner, string s1, Exception e)
        {
            Log(type, owner?.GetType().FullName ?? "", s1, e);
        }

        /// <summary>
        /// Byte payloads are never rendered. The line carries only type, s and s1 with a fixed
        /// placeholder and, unlike the string overload, no timestamp.
        /// </summary>
        public static void Log(int type, string s, string s1, byte[] ba)
        {
            if (log_level <= 0) return;

            try
            {
                Android.Util.Log.Info("Lorbelor", "[" + type.ToString() + "][" + s + "][" + s1 + "][bytes...]");
            }
            catch
            {
                log_level = 0;
            }
        }

        /// <summary>
        /// Builds an error message from the given texts and exception.
        /// </summary>
        /// <param name="ss"></param>
        /// <param name="ss1"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public static bool ErrorLog(string ss, string ss1, Exception e = null)
        {
            // The text joins ss, ss1 and, when e is given, the message and stack trace of e, of
            // its inner exception and of that one's inner exception; each deeper level is preceded
            // by a line holding a single space. Returns true unless composing the text throws.
            try
            {
                string errorMsg = "";
                errorMsg += ss + "\n";
                errorMsg += ss1 + "\n";
                if (e != null)
                {
                    errorMsg += "Exception.Message: " + e.Message + "\n";
                    errorMsg += "Exception.StackTrace: " + e.StackTrace + "\n";
                    if (e.InnerException != null)
                    {
                        errorMsg += " \n";
                        errorMsg += "InnerException.Message: " + e.InnerException.Message + "\n";
                        errorMsg += "InnerException.StackTrace: " + e.InnerException.StackTrace + "\n";
                        if (e.InnerException.InnerException != null)
                        {
                            errorMsg += " \n";
                            errorMsg += "InnerException.InnerException.Message: " + e.InnerException.InnerException.Message + "\n";
                            errorMsg += "InnerException.InnerException.StackTrace: " + e.InnerException.InnerException.StackTrace + "\n";
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Capture the Exception error and send it by e-mail immediately. Use it on critical exception error only.
        /// </summary>
        /// <param name="ss"></param>
        /// <param name="ss1"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public static bool SendExceptionError(string ss, string ss1, Exception e)
        {
            // Composes the same report as ErrorLog, then hands it to DSWeb.EmailSendOut with the
            // subject "System Error".
            try
            {
                string errorMsg = "";
                errorMsg += ss + "\n";
                errorMsg += ss1 + "\n";
                if (e != null)
                {
                    errorMsg += "Exception.Message: " + e.Message + "\n";
                    errorMsg += "Exception.StackTrace: " + e.StackTrace + "\n";
                    if (e.InnerException != null)
                    {
                        errorMsg += " \n";
                        errorMsg += "InnerException.Message: " + e.InnerException.Message + "\n";
                        errorMsg += "InnerException.StackTrace: " + e.InnerException.StackTrace + "\n";
                        if (e.InnerException.InnerException != null)
                        {
                            errorMsg += " \n";
                            errorMsg += "InnerException.InnerException.Message: " + e.InnerException.InnerException.Message + "\n";
                            errorMsg += "InnerException.InnerException.StackTrace: " + e.InnerException.InnerException.StackTrace + "\n";
                        }
                    }
                }

                // The lambda returns 1 once EmailSendOut has returned, whatever file_code it
                // gives. A result of 0 or below from RunSyncNewThread makes the method return
                // false, and any exception reaching this frame also gives false.
                if (DSAsyncHelper.RunSyncNewThread<int>(async ()=>{
                    string file_code = "";
                    DSWeb.EmailSendOut("webrequest@support.example", "sender@support.example", "", "System Error", errorMsg, null, null, false, out file_code);
                    return 1; 
                }) <= 0) return false;

            }
            catch
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Level constants outside DSLog. Information and Error use the values 1 and 3 that the Log
    /// type argument uses.
    /// </summary>
    public static class DSLogLevel
    {
        public const int Information = 1;
        public const int Error = 3;
    }

    public static class DSLogType
    {
        public const int INFORMATION = 1;
    }
}
