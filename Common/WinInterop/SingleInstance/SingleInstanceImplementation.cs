namespace Common.WinInterop.SingleInstance
{
    /// <summary>
    /// How a later instance hands its arguments to the running one.
    /// </summary>
    public enum SingleInstanceImplementation
    {
        /// <summary>
        /// Over a socket on 127.0.0.1.
        /// </summary>
        Socket,

        /// <summary>
        /// Over the WCF endpoint that GetSingleInstanceWcfUri names.
        /// </summary>
        WcfRemotingBased
    }
}
