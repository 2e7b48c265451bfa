/*
 * Opens the springboard services connection on a connected device and trades a name for a block of
 * bytes over it. Open starts the service through the device's Perform call and wraps the returned
 * handle. ExchangeData then uses the inherited serviceHandle to send the name's byte length as
 * four bytes, followed by the name, and reads back a four-byte size followed by that many bytes.
 * Every failure in the exchange ends in null, not an exception.
 */
using System;
using System.Linq;
using System.Text;

namespace App.Media
{
    public sealed class SpringBoardClient : ServiceClient
    {
        private SpringBoardClient(AppleDevice device, IntPtr handle): base(device, handle)
        {
            
        }

        private static string SERVICE_SPRINGBOARD_SERVICES = "com.apple.springboardservices";

        /// <summary>
        /// Throws for a null or unconnected device; a non-zero status from starting the service
        /// gives null rather than a client.
        /// </summary>
        internal static SpringBoardClient Open(AppleDevice device)
        {
            if (AppleDevice.AreEqual(device, null))
            {
                throw new ArgumentNullException("device");
            }

            if (!device.IsConnected)
            {
                throw new ArgumentException("Session with device must be started.", "device");
            }

            return device.Perform<SpringBoardClient, AppleDevice>(
                    (AppleDevice d) =>
                    {
                        IntPtr handle;

                        if (ServiceClient.AMDeviceSecureStartService(d.ConnectionHandle, CoreFoundationBridge.GetCFStringNoCopy(SERVICE_SPRINGBOARD_SERVICES), 0, out handle) != 0)
                        {
                            return null;
                        }

                        return new SpringBoardClient(d, handle);
                    }, device);
        }

        /// <summary>
        /// Any failure, from converting the name to a short or failed transfer, returns null; no
        /// exception leaves this method.
        /// </summary>
        protected internal byte[] ExchangeData(object name)
        {
            if (name == null)
            {
                return null;
            }
            byte[] imageData;
            try
            {
                IntPtr nameCFStringRef = CoreFoundationBridge.CopyNotCreate(name, false);
                if (nameCFStringRef == IntPtr.Zero)
                {
                    return null;
                }
                byte[] nameBytes = CoreFoundationBridge.GetCFStringBytes(nameCFStringRef, true);
                if (nameBytes == null)
                {
                    return null;
                }

                // The byte count, not the character count, is sent, so the receiver knows exactly
                // how many name bytes follow.
                byte[] nameLengthBytes = BitConverter.GetBytes(nameBytes.Length);

                nameLengthBytes = ReverseBytes(nameLengthBytes);

                if (AMDServiceConnectionSend(serviceHandle, nameLengthBytes, 4) != 4)
                {
                    return null;
                }
                if (AMDServiceConnectionSend(serviceHandle, nameBytes, nameBytes.Length) != nameBytes.Length)
                {
                    return null;
                }


                byte[] imageSizeBytes = new byte[4];

                if (AMDServiceConnectionReceive(serviceHandle, imageSizeBytes, 4) != 4)
                {
                    return null;
                }

                // The size is reversed before BitConverter reads it, so on a little-endian machine
                // the bytes 00 00 01 00 give 256.
                Array.Reverse(imageSizeBytes, 0, imageSizeBytes.Length);

                int imageSize = BitConverter.ToInt32(imageSizeBytes, 0);
                int received = 0;
                // A size of zero or less gives null before any buffer is made.
                if (imageSize <= 0)
                {
                    return null;
                }
                try
                {
                    imageData = new byte[imageSize];
                    received = AMDServiceConnectionReceive(serviceHandle, imageData, imageSize);
                }
                catch
                {
                    imageData = null;
                }
                // A failed allocation or receive, caught above, and an empty first receive all end
                // here with null.
                if (imageData == null || imageData.Length == 0 || received <= 0)
                {
                    return null;
                }

                // One receive may deliver fewer bytes than the size; when it delivers all of them,
                // the first buffer is returned as it is.
                if (received == imageSize)
                {
                    return imageData;
                }
                else
                {
                    // Collects the reply chunk by chunk. With a size of 100 and a first receive of
                    // 60, those 60 bytes go to offset 0; a 40-byte buffer is filled next and
                    // copied to offset 60; the total of 100 then ends the loop.
                    byte[] assembledData = new byte[imageSize];

                    int receivedTotal = received;
                    int writeOffset = 0;
                    do
                    {
                        int copyLength = imageSize > received ? received : imageSize;

                        Array.Copy(imageData, 0, assembledData, writeOffset, copyLength);

                        writeOffset += copyLength;

                        if (receivedTotal >= imageSize)
                        {
                            break;
                        }
                        else
                        {
                            imageData = new byte[imageSize - receivedTotal];
                            received = AMDServiceConnectionReceive(serviceHandle, imageData, imageData.Length);
                            // A receive of zero or less partway through drops everything gathered
                            // so far.
                            if (received <= 0)
                            {
                                return null;
                            }
                            receivedTotal = receivedTotal + received;
                        }
                    }
                    while (true);
                    imageData = assembledData;
                }
            }
            catch (Exception)
            {
                return null;
            }
            return imageData;
        }
    }
}
