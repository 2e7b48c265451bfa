// Stand-in for the data types of the licence service that Activation.ActivationManager talks to.
// Only the members that ActivationManager uses.
using System;

namespace Activation
{
    /// <summary>
    /// An error or status message of the licence service.
    /// </summary>
    public class ShiningException : Exception
    {
        public ShiningException(string message) : base(message)
        {
        }
    }

    public class ActivationResult
    {
        public int Result { get; set; }

        public string ActivationInput { get; set; }
    }

    public class ProductActivationResult
    {
    }

    public enum LicenseType
    {
        None,
        FreeTrial,
        Subscription,
        Lifetime
    }

    public enum ActivationStates
    {
        Null,
        Trial,
        TrialExpired,
        SubscriptionActivated,
        SubscriptionExpired,
        SubscriptionReseted,
        SubscriptionDeactivated,
        LifetimeActivated,
        ConnectionRequireVerification,
        NotCompatibleVersion
    }

    public class TrialNotice
    {
    }

    public class LicenseInfo
    {
        public LicenseType LicenseType { get; set; }

        public DateTime? ExpirationDate { get; set; }

        public ActivationStates ActivationState { get; set; }

        public TimeSpan TimeLeft { get; set; }
    }
}
