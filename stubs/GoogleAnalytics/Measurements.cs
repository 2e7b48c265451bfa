// Stand-in for the analytics service's measurement types (an outside analytics service that
// can't be had here). Only what WALTR's SingleInstanceLauncher uses: an exception measurement.
namespace GoogleAnalytics.MeasurementProtocol.Measurements
{
    /// <summary>
    /// One event to send to the analytics service.
    /// </summary>
    public interface IMeasurement
    {
    }

    /// <summary>
    /// An exception that the program met.
    /// </summary>
    public class Exceptions : IMeasurement
    {
        public Exceptions(string description, bool isFatal, string applicationName, string clientId)
        {
            this.Description = description;
            this.IsFatal = isFatal;
            this.ApplicationName = applicationName;
            this.ClientId = clientId;
        }

        public string Description { get; }

        public bool IsFatal { get; }

        public string ApplicationName { get; }

        public string ClientId { get; }
    }
}
