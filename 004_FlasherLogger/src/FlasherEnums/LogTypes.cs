namespace FlasherLogger.FlasherEnums
{
    /// <summary>
    /// Where a logger records.
    /// </summary>
    public enum LogTypes
    {
        File = 0,
    }
}
