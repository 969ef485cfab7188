using FlasherLogger.AbstractFlasher;
using FlasherLogger.FlasherEnums;
using FlasherLogger.FlasherInterface;
using FlasherLogger.LogFile;

namespace FlasherLogger.FactoryFlasher
{
    /// <summary>
    /// Hands out the logger of a log type.
    /// </summary>
    public class FactoryLogger : AbstractLogger
    {
        public override ILogger GetLogType(LogTypes Type)
        {
            return new FileLogger();
        }
    }
}
