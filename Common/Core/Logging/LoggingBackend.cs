namespace Common.Core.Logging
{
    /// <summary>
    /// Records each message at or above LoggerTreshold, with its source and level, in a log;
    /// lower messages are dropped.
    /// </summary>
    public class LoggingBackend
    {
        private readonly ILogger target;

        public LoggingBackend(ILogger target)
        {
            this.target = target;
        }

        public LogMessageLevel LoggerTreshold { get; set; }

        public void Log(string source, string message, LogMessageLevel level)
        {
            if (level >= this.LoggerTreshold)
            {
                this.target.Log($"[{level}] {source}: {message}");
            }
        }
    }
}
