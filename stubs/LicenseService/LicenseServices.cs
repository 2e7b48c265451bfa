// Stand-in for the licence service that Activation.ActivationManager talks to. It always
// refuses: every key check answers false, and every activation or status request is answered by
// a refusal raised on the matching status event. ReadLicenseInfo returns the stored licence;
// none is stored unless a test's own call to StoreLicenseInfo stores one.
using System;

namespace Activation
{
    public interface IKeyValidator
    {
        bool CheckLicenseKey(string key);
    }

    public interface ILicenseCore
    {
        event Action<ShiningException> StatusUpdated;
        event EventHandler LicenseChanged;
        event Action<ShiningException> LicenseStatusChanged;
        event EventHandler CoreChanged;

        bool CheckLicenseError(ShiningException error);
        void UpdateLicenseState();
        void ActivateLicense(string key);
    }

    public class ILicenseServices : ILicenseCore, IKeyValidator
    {
        internal const string Refusal = "The licence service is not reachable: the licence can't be checked.";

        private LicenseInfo storedLicense;

        public static ILicenseServices Current { get; } = new ILicenseServices();

        public event Action<ShiningException> StatusFailed;
        public event Action<ProductActivationResult> StatusReceived;
        public event Action<ShiningException> StatusUpdated;
        public event EventHandler LicenseChanged;
        public event Action<ShiningException> LicenseStatusChanged;
        public event EventHandler CoreChanged;

        /// <summary>
        /// Only a test's own call stores a licence.
        /// </summary>
        public void StoreLicenseInfo(LicenseInfo license)
        {
            this.storedLicense = license;
        }

        public LicenseInfo ReadLicenseInfo(bool updateFromTmp)
        {
            return this.storedLicense ?? new LicenseInfo();
        }

        public void RequestStatus()
        {
            this.StatusFailed?.Invoke(new ShiningException(Refusal));
        }

        public bool CheckLicenseKey(string key)
        {
            return false;
        }

        public bool CheckLicenseError(ShiningException error)
        {
            return error != null;
        }

        public void UpdateLicenseState()
        {
        }

        public void ActivateLicense(string key)
        {
            this.StatusUpdated?.Invoke(new ShiningException(Refusal));
        }
    }

    public class IOfflineActivator
    {
        public static IOfflineActivator Current { get; } = new IOfflineActivator();

        public event EventHandler OfflineChanged;
        public event Action<ShiningException> OfflineStatusChanged;

        public bool CheckLicenseKey(string key)
        {
            return false;
        }

        public void ActivateLicense(string activationInput)
        {
            this.OfflineStatusChanged?.Invoke(new ShiningException(ILicenseServices.Refusal));
        }
    }

    public class IRemoteActivator
    {
        public static IRemoteActivator Current { get; } = new IRemoteActivator();

        public event Action<ShiningException> RemoteStatusChanged;
        public event Action<ActivationResult> RemoteActivationCompleted;

        public void RequestActivation()
        {
            this.RemoteStatusChanged?.Invoke(new ShiningException(ILicenseServices.Refusal));
        }
    }

    public class IOnlineActivator
    {
        public static IOnlineActivator Current { get; } = new IOnlineActivator();

        public event EventHandler OnlineChanged;
        public event Action<ShiningException> OnlineStatusChanged;
        public event EventHandler LicenseChanged;
        public event Action<ShiningException> LicenseStatusChanged;

        /// <summary>
        /// No licence is ever activated online.
        /// </summary>
        public LicenseInfo ReadLicenseInfo(bool updateFromTmp)
        {
            return new LicenseInfo();
        }

        /// <summary>
        /// The stand-in keeps no key.
        /// </summary>
        public void StoreLicenseKey(string key)
        {
        }

        public void ActivateLicense(string key, string activationInput)
        {
            this.OnlineStatusChanged?.Invoke(new ShiningException(ILicenseServices.Refusal));
        }
    }

    public static class LicenseKeyAuthority
    {
        public static bool ValidateLicenseKey(string key)
        {
            return false;
        }
    }

    public static class LicenseKeyChecker
    {
        public static bool CheckLicenseKey(string key)
        {
            return false;
        }
    }
}
