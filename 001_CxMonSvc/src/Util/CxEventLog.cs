using System.Diagnostics;

namespace CxMonSvc.Util
{
    /// <summary>
    /// Writes the service's entries to the Application event log.
    /// </summary>
    static class CxEventLog
    {
        private const string _source = "CxMonSvc";

        public static void Log(string message, EventLogEntryType type)
        {
            EventLog.WriteEntry(_source, message, type);
        }
    }
}
