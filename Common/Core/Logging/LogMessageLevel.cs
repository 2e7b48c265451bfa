namespace Common.Core.Logging
{
    /// <summary>
    /// Severity of a log message, lowest first.
    /// </summary>
    public enum LogMessageLevel
    {
        Debug,
        Info,
        Warning,
        Error
    }
}
