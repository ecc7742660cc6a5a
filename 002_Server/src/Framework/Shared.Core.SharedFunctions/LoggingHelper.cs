using System;
using System.Diagnostics;

namespace Daltetec.Framework.Shared.Core.SharedFunctions {

    /// <summary>
    /// Writes log entries through System.Diagnostics.Trace; the host decides where they go (its trace listeners).
    /// </summary>
    public static class LoggingHelper {

        public static void Write(TraceEventType eventType, string message) {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}: {2}", DateTime.Now, eventType, message));
        }

        public static void Write(TraceEventType eventType, string format, params object[] args) {
            Write(eventType, string.Format(format, args));
        }

        public static void Write(TraceEventType eventType, Exception exception) {
            Write(eventType, exception.ToString());
        }
    }
}
