using FlasherLogger.FlasherEnums;

namespace FlasherLogger.FlasherInterface
{
    public interface ILogger
    {
        /// <summary>
        /// Records the message at this level in the log named fileName.
        /// </summary>
        void RecordLog(LogLevel level, string message, string fileName);
    }
}
