using System;

namespace Common.Core.WCFHelpers
{
    /// <summary>
    /// The address of a WCF endpoint on this machine.
    /// </summary>
    [Serializable]
    public class WCFUriBase
    {
        public WCFUriBase(Uri uri)
        {
            this.Uri = uri;
        }

        public Uri Uri { get; }
    }
}
