using System.ServiceModel;

namespace Common.WinInterop.SingleInstance
{
    /// <summary>
    /// The endpoint on which the running instance takes the arguments of a later one.
    /// </summary>
    [ServiceContract]
    public interface ISingleInstanceArgumentsService
    {
        [OperationContract]
        void SendArguments(string[] args);
    }
}
