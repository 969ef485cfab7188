using System;
using System.IO;
using FlasherLogger.FlasherEnums;
using FlasherLogger.FlasherInterface;

namespace FlasherLogger.LogFile
{
    /// <summary>
    /// Appends each entry to a text file as a timestamped line.
    /// </summary>
    public class FileLogger : ILogger
    {
        private static readonly object file_lock = new object();

        public void RecordLog(LogLevel level, string message, string fileName)
        {
            lock (file_lock)
            {
                File.AppendAllText(fileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message + Environment.NewLine);
            }
        }
    }
}
