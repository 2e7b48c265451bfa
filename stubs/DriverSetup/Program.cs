// Stand-in for the drivers' setup program (iTunesSetup.exe, a Windows installer) that the
// drivers' archive carries. It installs nothing: it says what it was asked and exits.
using System;

namespace Stubs.DriverSetup
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("Driver setup stand-in asked to run with: " + string.Join(" ", args));
            return 0;
        }
    }
}
