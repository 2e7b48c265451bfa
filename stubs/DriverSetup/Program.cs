// Stand-in for the drivers' setup program (iTunesSetup.exe, a Windows installer) that the
// drivers' archive carries. It installs nothing: it says what it was asked and exits, with the
// code in the environment variable DRIVER_SETUP_EXIT_CODE when it is set (a failed setup), else 0.
using System;

namespace Stubs.DriverSetup
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("Driver setup stand-in asked to run with: " + string.Join(" ", args));
            int.TryParse(Environment.GetEnvironmentVariable("DRIVER_SETUP_EXIT_CODE"), out int exitCode);
            return exitCode;
        }
    }
}
