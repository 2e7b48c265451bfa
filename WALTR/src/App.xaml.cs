using System.Reflection;
using System.Windows;
using Common.Core.Logging;
using Common.Core.WCFHelpers;
using GoogleAnalytics.MeasurementProtocol.Measurements;

namespace WALTR
{
    /// <summary>
    /// The program's WPF application: it opens the main window.
    /// </summary>
    public partial class App : Application
    {
        public static App CurrentApp
        {
            get { return (App) Current; }
        }

        /// <summary>
        /// The program's own arguments go where a later start's arguments go, once the main window
        /// that StartupUri opens after this, and its view models, exist.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Dispatcher.InvokeAsync(() => ExternalArguments.SetArgs(e.Args));
        }

        public static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// This build has no analytics service: the event is written to the program's log and
        /// nothing is sent.
        /// </summary>
        public bool LogEvents(IMeasurement measurement)
        {
            var exception = measurement as Exceptions;
            Logger.Log($"Analytics event not sent: {exception?.Description ?? measurement.GetType().Name}");
            return false;
        }
    }
}
