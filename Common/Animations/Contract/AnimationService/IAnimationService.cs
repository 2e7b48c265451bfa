using System.ServiceModel;

namespace Common.Animations.Contract.AnimationService
{
    /// <summary>
    /// Contract of the animation service that Animations.Client.AnimationServiceClient calls.
    /// </summary>
    [ServiceContract]
    public interface IAnimationService
    {
        [OperationContract]
        byte[] PrepareAnimationOnPNGformatting(byte[] shadowDepth, byte[] universalIdentificationBitmap);

        [OperationContract]
        byte[] ReturnBitmapAnimatedElement(byte[] BitmapPaxmlBytes, byte[] ValidBitmap83Bytes);

        /// <summary>
        /// Bytes of the properties file of the classic device mounted at the drive, null when there is none.
        /// </summary>
        [OperationContract]
        byte[] GetClassicDeviceProperties(string drive);
    }
}
