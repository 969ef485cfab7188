namespace FlasherLogger.FlasherEnums
{
    /// <summary>
    /// Level of a log entry.
    /// </summary>
    public enum LogLevel
    {
        Information = 0,
    }
}
