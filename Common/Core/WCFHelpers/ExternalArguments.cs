using System;

namespace Common.Core.WCFHelpers
{
    /// <summary>
    /// The arguments handed to the running program: its own at start, then each later instance's.
    /// </summary>
    public static class ExternalArguments
    {
        private static string[] args = new string[0];

        /// <summary>
        /// Raised with the arguments each time they arrive.
        /// </summary>
        public static event Action<string[]> ArgsArrived;

        public static string[] Args
        {
            get { return args; }
        }

        public static void SetArgs(string[] newArgs)
        {
            args = newArgs ?? new string[0];
            ArgsArrived?.Invoke(args);
        }
    }
}
