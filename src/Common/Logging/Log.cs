using System;
using System.Globalization;

namespace DRAVEVIO.Robotics.Paint.Logging
{
    /// <summary>
    /// The program's log: one line per entry on the standard error stream, with time, severity and
    /// thread.
    /// </summary>
    public static class Log
    {
        /// <summary>How serious an entry is.</summary>
        public enum Severity
        {
            ERROR,
            Error = ERROR,
            WARNING,
        }

        private static readonly object s_Lock = new object();

        /// <summary>Logs a caught exception with its type, message and stack trace (inner exceptions too).</summary>
        public static void Exception(Exception exception)
        {
            if (exception == null)
            {
                return;
            }
            Write("EXCEPTION", exception.ToString());
        }

        /// <summary>Runs the action; an exception it throws is logged, not passed on.</summary>
        public static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Exception(e);
            }
        }

        /// <summary>Logs a message with the given severity.</summary>
        public static void Msg(Severity severity, string text)
        {
            Write(severity == Severity.ERROR ? "ERROR" : severity.ToString(), text ?? string.Empty);
        }

        private static void Write(string severity, string text)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture)
                + " [" + severity + "] (thread "
                + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture)
                + ") " + text;
            lock (s_Lock)
            {
                try
                {
                    Console.Error.WriteLine(line);
                    Console.Error.Flush();
                }
                catch (System.IO.IOException)
                {
                    // No usable error stream: the entry is lost, the program goes on.
                }
            }
        }
    }
}
