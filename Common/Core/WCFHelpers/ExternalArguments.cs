namespace Common.Core.WCFHelpers
{
    /// <summary>
    /// The arguments that the last later instance handed to the running program.
    /// </summary>
    public static class ExternalArguments
    {
        private static string[] args = new string[0];

        public static string[] Args
        {
            get { return args; }
        }

        public static void SetArgs(string[] newArgs)
        {
            args = newArgs ?? new string[0];
        }
    }
}
