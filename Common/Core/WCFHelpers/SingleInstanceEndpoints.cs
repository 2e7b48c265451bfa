using System;

namespace Common.Core.WCFHelpers
{
    /// <summary>
    /// Addresses of the endpoints through which a running program takes the arguments of its
    /// later instances.
    /// </summary>
    public static class SingleInstanceEndpoints
    {
        private const int FirstPort = 40000;
        private const int PortCount = 20000;

        /// <summary>
        /// The net.tcp address on 127.0.0.1 named by the id: the same id always gives the same
        /// address.
        /// </summary>
        public static WCFUriBase Create(string id)
        {
            int hash = 0;
            foreach (char c in id)
            {
                hash = unchecked(hash * 31 + c);
            }
            int port = FirstPort + (int)((uint)hash % PortCount);
            return new WCFUriBase(new Uri($"net.tcp://127.0.0.1:{port}/SingleInstance/{Uri.EscapeDataString(id)}"));
        }
    }
}
