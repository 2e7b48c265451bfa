namespace Common.Core.Logging
{
    /// <summary>
    /// Receives the lines of a log.
    /// </summary>
    public interface ILogger
    {
        void Log(string message);
    }
}
