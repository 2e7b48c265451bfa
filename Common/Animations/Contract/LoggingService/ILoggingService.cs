using System.ServiceModel;
using Common.Core.Logging;

namespace Common.Animations.Contract.LoggingService
{
    /// <summary>
    /// Contract of the logging service that App.Logging.LoggingServiceHost serves.
    /// </summary>
    [ServiceContract]
    public interface ILoggingService
    {
        [OperationContract]
        void Log(string source, string message, LogMessageLevel level);

        [OperationContract]
        void SetLoggerTreshold(LogMessageLevel level);
    }
}
