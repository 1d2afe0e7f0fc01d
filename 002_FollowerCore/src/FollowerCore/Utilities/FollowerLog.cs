/*
 * All three Log overloads end in one Trace.WriteLine stamped with local time to the millisecond;
 * the exception overloads fold the exception text into the message first.
 */
namespace FollowerCore.Utilities
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Writes one line per call through System.Diagnostics.Trace: time, severity, source, message
    /// and, when given, the exception.
    /// </summary>
    public static class FollowerLog
    {
        public static void Log(string source, Severity severity, string message)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, severity, source, message));
        }

        public static void Log(string source, Severity severity, string message, Exception e)
        {
            // String concatenation turns a null exception into an empty string, so the message is
            // still written.
            Log(source, severity, message + " " + e);
        }

        public static void Log(string source, Severity severity, Exception e)
        {
            // Here a null exception throws NullReferenceException from ToString.
            Log(source, severity, e.ToString());
        }
    }

    public enum Level
    {
        NORMAL,
        DETAILED
    }

    public enum Severity
    {
        FATALERROR,
        WARNING,
        INFORMATION,
        DETAILED
    }
}
