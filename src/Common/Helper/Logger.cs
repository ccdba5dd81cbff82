using System;
using System.Diagnostics;

namespace Common.Helper
{
    /// <summary>
    /// Writes through System.Diagnostics.Trace, so the calling program picks where the log goes by
    /// its trace listeners.
    /// </summary>
    public static class Logger
    {
        public static void Error(Exception ex, int eventId)
        {
            Trace.TraceError("{0}: {1}", eventId, ex);
        }

        public static void DebugInfo(string message)
        {
            Trace.WriteLine(message, "Debug");
        }

        public static void VerboseInfo(string message)
        {
            Trace.WriteLine(message, "Verbose");
        }
    }
}
