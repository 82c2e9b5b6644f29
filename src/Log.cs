using System;
using System.IO;

namespace MelveRio
{
    /// <summary>
    /// Writes timestamped lines to MelveRio.log in the working directory, beside config.xml.
    /// </summary>
    static class Log
    {
        static readonly string _logFile = "MelveRio.log";
        static readonly object _lock = new object();

        /// <summary>
        /// Starts the log anew; Program.Main calls it once at launch, before anything logs.
        /// </summary>
        public static void InitLogger()
        {
            lock (_lock)
            {
                File.WriteAllText(_logFile, "");
            }
            AddLog("Log started");
        }

        public static void AddLog(string message)
        {
            lock (_lock)
            {
                File.AppendAllText(_logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + message + Environment.NewLine);
            }
        }

        public static void AddLog(string message, Exception ex)
        {
            AddLog(message + ex.ToString());
        }
    }
}
