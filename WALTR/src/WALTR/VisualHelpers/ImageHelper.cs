using System.IO;
using System.Windows.Media.Imaging;

namespace WALTR.VisualHelpers
{
    public static class ImageHelper
    {
        /// <summary>
        /// The picture in the bytes, frozen; null for no bytes. Bytes that are no picture throw.
        /// </summary>
        public static BitmapSource GetBitmapSourceFromBytes(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return null;

            var image = new BitmapImage();
            using (var stream = new MemoryStream(bytes))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }
    }
}
