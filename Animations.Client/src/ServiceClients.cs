/*
 * Two WCF client proxies, each implementing its service contract by passing every call unchanged
 * to the channel that ClientBase creates from the given binding and endpoint. Return values and
 * faults come straight from the remote service, and neither class adds checks or state of its own.
 */
namespace Animations.Client {
    public class AnimationServiceClient : System.ServiceModel.ClientBase<Common.Animations.Contract.AnimationService.IAnimationService>, Common.Animations.Contract.AnimationService.IAnimationService {
        /// <summary>
        /// Only the binding and address passed here decide the transport and target, since no
        /// configuration-based constructor is offered.
        /// </summary>
        public AnimationServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress address) : 
                base(binding, address) {
        }
        
        public byte[] PrepareAnimationOnPNGformatting(byte[] shadowDepth, byte[] universalIdentificationBitmap) {
            // Both byte arrays are sent as they are, so null or empty input reaches the service
            // unchecked.
            return base.Channel.PrepareAnimationOnPNGformatting(shadowDepth, universalIdentificationBitmap);
        }
        
        public byte[] ReturnBitmapAnimatedElement(byte[] BitmapPaxmlBytes, byte[] ValidBitmap83Bytes) {
            return base.Channel.ReturnBitmapAnimatedElement(BitmapPaxmlBytes, ValidBitmap83Bytes);
        }
        
        public byte[] GetClassicDeviceProperties(string drive) {
            return base.Channel.GetClassicDeviceProperties(drive);
        }
    }
}
namespace Animations.Client {
    public class LoggingServiceClient : System.ServiceModel.ClientBase<Common.Animations.Contract.LoggingService.ILoggingService>, Common.Animations.Contract.LoggingService.ILoggingService {
        public LoggingServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress address) : 
                base(binding, address) {
        }
        
        public void Log(string source, string message, Common.Core.Logging.LogMessageLevel level) {
            // No filtering by level happens in the client; every message is sent through the
            // channel.
            base.Channel.Log(source, message, level);
        }
        
        public void SetLoggerTreshold(Common.Core.Logging.LogMessageLevel level) {
            base.Channel.SetLoggerTreshold(level);
        }
    }
}
