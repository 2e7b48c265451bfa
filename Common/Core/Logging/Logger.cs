namespace Common.Core.Logging
{
    /// <summary>
    /// The program's log: each line goes to the current logger, and is dropped while there is none.
    /// </summary>
    public static class Logger
    {
        private static ILogger current;

        public static ILogger Current
        {
            get { return current; }
            set { current = value; }
        }

        public static void Log(string message)
        {
            current?.Log(message);
        }
    }
}
