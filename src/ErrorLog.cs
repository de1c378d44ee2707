/*
 * Writes timestamped log lines to System.Diagnostics.Trace, using the type argument's name as the
 * trace category so each class logs under its own name. The four public methods differ only in the
 * level text and in whether an exception is appended.
 */
using System;
using System.Diagnostics;

namespace com.lordevan.Rows
{
    /// <summary>
    /// Writes through System.Diagnostics.Trace under the class name; Web.config sends the trace to the log file.
    /// </summary>
    public class ErrorLog<T>
    {
        public void LogInfo(string message)
        {
            Write("INFO", message, null);
        }

        public void LogError(string message)
        {
            Write("ERROR", message, null);
        }

        public void LogError(string message, Exception exception)
        {
            Write("ERROR", message, exception);
        }

        public void LogFatal(string message, Exception exception)
        {
            Write("FATAL", message, exception);
        }

        private void Write(string level, string message, Exception exception)
        {
            // The "s" format gives a sortable local timestamp with no offset. An exception's
            // ToString follows on the next lines.
            Trace.WriteLine(DateTime.Now.ToString("s") + " " + level + " " + message + (exception == null ? "" : Environment.NewLine + exception), typeof(T).Name);
        }
    }
}
