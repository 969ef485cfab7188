/*
 * Abstract base for factories that return the logger for a log type.
 */
using FlasherLogger.FlasherEnums;
using FlasherLogger.FlasherInterface;

namespace FlasherLogger.AbstractFlasher
{
    public abstract class AbstractLogger
    {
        /// <summary>
        /// FactoryLogger's override ignores Type and returns a new FileLogger.
        /// </summary>
        public abstract ILogger GetLogType(LogTypes Type);
    }
}
