using System;
using System.Linq;
using System.Windows;
using Common.Animations.Contract.LoggingService;
using Common.Core.Logging;

namespace App.Logging {
    /// <summary>
    /// One instance serves all calls, which may run concurrently, so Backend can be swapped
    /// mid-call.
    /// </summary>
    [System.ServiceModel.ServiceBehavior(
    InstanceContextMode = System.ServiceModel.InstanceContextMode.Single,
    ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple)]
    public sealed class LoggingServiceHost : ILoggingService {
        /// <summary>
        /// May be null; both service operations then do nothing.
        /// </summary>
        private LoggingBackend backend;

        public LoggingServiceHost(LoggingBackend initialBackend) {
            backend = initialBackend;
        }

        public LoggingBackend Backend {
            get { return backend; }
            set { backend = value; }
        }

        #region ILoggingService Members

        public void Log(string source, string message, LogMessageLevel level) {
            // Reading the field once keeps the null check and the call on the same backend if
            // another thread sets Backend in between.
            var current = backend;

            if (current != null) {
                current.Log(source, message, level);
            }
        }
        public void SetLoggerTreshold(LogMessageLevel level) {
            var current = backend;

            if (current != null) {
                // Only the backend present now gets this threshold; one assigned later keeps its
                // own.
                current.LoggerTreshold = level;
            }
        }

        #endregion
    }
}
