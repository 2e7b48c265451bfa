// Stand-in for the animation service, a server that this program only calls and that is not
// part of it. It is hosted over WCF on this machine so that Animations.Client can be run.
using System.IO;
using Common.Animations.Contract.AnimationService;

namespace Stubs.AnimationService
{
    public class AnimationServiceStub : IAnimationService
    {
        /// <summary>
        /// Nothing in this program shows what the service makes of the two pictures: the stand-in
        /// hands back its first argument.
        /// </summary>
        public byte[] PrepareAnimationOnPNGformatting(byte[] shadowDepth, byte[] universalIdentificationBitmap)
        {
            return shadowDepth;
        }

        /// <summary>
        /// Nothing in this program shows what the service makes of the two pictures: the stand-in
        /// hands back its first argument.
        /// </summary>
        public byte[] ReturnBitmapAnimatedElement(byte[] BitmapPaxmlBytes, byte[] ValidBitmap83Bytes)
        {
            return BitmapPaxmlBytes;
        }

        /// <summary>
        /// The properties file that a classic device keeps on its drive, null when there is none.
        /// </summary>
        public byte[] GetClassicDeviceProperties(string drive)
        {
            string path = Path.Combine(drive, "iPod_Control", "Device", "SysInfoExtended");
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
    }
}
