using System.Net;
using System.Net.Sockets;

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
    }
}
