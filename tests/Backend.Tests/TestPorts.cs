using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Common.WinInterop.ManagedProgram;
using Xunit;

// The programs' singletons and settings are shared by the tests, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    static class TestPorts
    {
        /// <summary>
        /// A port on 127.0.0.1 that nothing listens on now.
        /// </summary>
        public static int Free()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Points the programs' work folder at a new folder of this test run.
        /// </summary>
        public static string UseTestWorkFolder()
        {
            if (workFolder == null)
            {
                workFolder = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));
                AppPaths.WorkDirectoryPath = workFolder;
            }
            return workFolder;
        }

        static string workFolder;

        /// <summary>
        /// The text of a log file that its logger still holds open.
        /// </summary>
        public static string ReadShared(string path)
        {
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
