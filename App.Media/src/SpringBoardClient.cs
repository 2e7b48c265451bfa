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

                byte[] _size_endian = BitConverter.GetBytes(nameBytes.Length);

                _size_endian = ReverseBytes(_size_endian);

                if (AMDServiceConnectionSend(serviceHandle, _size_endian, 4) != 4)
                {
                    return null;
                }
                if (AMDServiceConnectionSend(serviceHandle, nameBytes, nameBytes.Length) != nameBytes.Length)
                {
                    return null;
                }


                byte[] size = new byte[4];

                if (AMDServiceConnectionReceive(serviceHandle, size, 4) != 4)
                {
                    return null;
                }

                Array.Reverse(size, 0, size.Length);

                int _size = BitConverter.ToInt32(size, 0);
                int cnt = 0;
                if (_size <= 0)
                {
                    return null;
                }
                try
                {
                    imageData = new byte[_size];
                    cnt = AMDServiceConnectionReceive(serviceHandle, imageData, _size);
                }
                catch
                {
                    imageData = null;
                }
                if (imageData == null || imageData.Length == 0 || cnt <= 0)
                {
                    return null;
                }

                if (cnt == _size)
                {
                    return imageData;
                }
                else
                {
                    byte[] _dataResult = new byte[_size];

                    int rcTotal = cnt;
                    int _ccIndex = 0;
                    do
                    {
                        int cIndex = _size > cnt ? cnt : _size;

                        Array.Copy(imageData, 0, _dataResult, _ccIndex, cIndex);

                        _ccIndex += cIndex;

                        if (rcTotal >= _size)
                        {
                            break;
                        }
                        else
                        {
                            imageData = new byte[_size - rcTotal];
                            cnt = AMDServiceConnectionReceive(serviceHandle, imageData, imageData.Length);
                            if (cnt <= 0)
                            {
                                return null;
                            }
                            rcTotal = rcTotal + cnt;
                        }
                    }
                    while (true);
                    imageData = _dataResult;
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
