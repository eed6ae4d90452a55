using System;
using System.IO;

namespace DBL
{
    /// <summary>
    /// Keeps a log of errors in ErrorLog.txt beside the program.
    /// </summary>
    public static class ErrorLog
    {
        private static readonly object _lock = new object();

        public static string LogFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog.txt");

        /// <summary>
        /// Appends the text with the time. Never throws: it is called from catch and finally
        /// blocks whose own exception must still reach the caller.
        /// </summary>
        public static void ErrLog(string text)
        {
            try
            {
                lock (_lock)
                {
                    File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
                }
            }
            catch
            {
                // Nowhere left to report a failed log write.
            }
        }
    }
}
