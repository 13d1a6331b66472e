using System;
using System.IO;

namespace RD06.Configure
{
    /// <summary>
    /// Log file
    /// </summary>
    public enum LogFile
    {
        /// <summary>
        /// Log/Error.log
        /// </summary>
        Error
    }
    /// <summary>
    /// Log helper
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// Append one line to Log/[logFile].log under the program folder
        /// </summary>
        /// <param name="logFile">log file</param>
        /// <param name="type">type that writes</param>
        /// <param name="message">message</param>
        public static void WriteLog(LogFile logFile, Type type, string message)
        {
            // Called from catch blocks, so it never throws.
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                Directory.CreateDirectory(path);
                File.AppendAllText(Path.Combine(path, logFile + ".log"),
                    string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, type?.FullName, message, Environment.NewLine));
            }
            catch
            {
            }
        }
    }
}
