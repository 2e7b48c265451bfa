using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using DL = System.Diagnostics.Debug;

namespace App.Media
{
    public class ServiceClient
    {
        protected AppleDevice device;
        protected IntPtr serviceHandle = IntPtr.Zero;

        protected ServiceClient(AppleDevice device, IntPtr handle)
        {
            this.device = device;
            serviceHandle = handle;
        }

        public AppleDevice Device
        {
            get { return device; }
            private set { device = value; }
        }

        #region P/Invokes

        [DllImport("MobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int AMDeviceStartService(SafeDeviceHandle device, IntPtr service_name, out IntPtr handle);
        [DllImport("MobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int AMDeviceSecureStartService(SafeDeviceHandle device, IntPtr service_name, int unused, out IntPtr handle);
        [DllImport("MobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int AMDServiceConnectionGetSocket(IntPtr connection);
        [DllImport("MobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr AMDServiceConnectionGetSecureIOContext(IntPtr connection);
        [DllImport("MobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int AFCConnectionSetSecureContext(IntPtr connection, IntPtr ctx);

        [DllImport("MobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int AMDServiceConnectionSend(IntPtr connection, byte[] data, long size);
        [DllImport("MobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int AMDServiceConnectionReceive(IntPtr connection, byte[] data, long size);

        #endregion

        #region IO handling

        /// <summary>
        /// Trys to read as much as possible until size.
        /// </summary>
        internal byte[] ReceiveBytes(long size)
        {
            if (size <= 0) return null;
            byte[] ret;
            int cnt = 0;

            try
            {
                ret = new byte[size];
                System.Threading.Thread.Sleep(1);
                cnt = AMDServiceConnectionReceive(serviceHandle, ret, size);
            }
            catch
            {
                ret = null;
            }

            if (ret == null || ret.Length == 0 || cnt <= 0)
            {
                return null;
            }
            else if (cnt == size)
            {
                return ret;
            }
            else
            {
                List<byte> list = new List<byte>();
                do
                {
                    if (size > cnt)
                    {
                        for (int i = 0; i < cnt; i++)
                        {
                            list.Add(ret[i]);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < size; i++)
                        {
                            list.Add(ret[i]);
                        }
                    }

                    if (cnt == size)
                    {
                        break;
                    }
                    else
                    {
                        size = size - cnt;
                        ret = new byte[size];
                        cnt = AMDServiceConnectionReceive(serviceHandle, ret, size);
                    }
                }
                while (cnt > 0);
                ret = list.ToArray();
                list.Clear();
                return ret;
            }
        }

        internal byte[] ReceivePrefixedBytes()
        {
            byte[] data = new byte[4];
            if (AMDServiceConnectionReceive(serviceHandle, data, 4) == 4)
            {
                Array.Reverse(data, 0, data.Length);

                int _size = BitConverter.ToInt32(data, 0);
                int cnt = 0;
                if (_size > 0)
                {
                    try
                    {
                        data = new byte[_size];
                        cnt = AMDServiceConnectionReceive(serviceHandle, data, _size);
                    }
                    catch
                    {
                        data = null;
                    }
                    if (data == null || cnt <= 0)
                    {
                        return null;
                    }

                    if (cnt != _size)
                    {
                        List<byte> list = new List<byte>();
                        do
                        {
                            for (int i = 0; i < cnt; i++)
                            {
                                list.Add(data[i]);
                            }

                            if (cnt == _size)
                            {
                                break;
                            }
                            else
                            {
                                _size = _size - cnt;
                                data = new byte[_size];
                                cnt = AMDServiceConnectionReceive(serviceHandle, data, _size);
                            }
                        }
                        while (cnt > 0);
                        data = list.ToArray();
                    }
                    return data;
                }
            }
            return null;
        }

        internal static object ReceivePlist(IntPtr handle)
        {
            object ret;

            byte[] data = new byte[4];
            if (AMDServiceConnectionReceive(handle, data, 4) == 4)
            {
                Array.Reverse(data, 0, data.Length);

                int _size = BitConverter.ToInt32(data, 0);
                int cnt = 0;
                if (_size > 0)
                {
                    try
                    {
                        data = new byte[_size];
                        cnt = AMDServiceConnectionReceive(handle, data, _size);
                    }
                    catch
                    {
                        data = null;
                    }
                    if (data == null || cnt <= 0)
                    {
                        return null;
                    }

                    if (cnt != _size)
                    {
                        List<byte> list = new List<byte>();
                        do
                        {
                            for (int i = 0; i < cnt; i++)
                            {
                                list.Add(data[i]);
                            }

                            if (cnt == _size)
                            {
                                break;
                            }
                            else
                            {
                                _size = _size - cnt;
                                data = new byte[_size];
                                cnt = AMDServiceConnectionReceive(handle, data, _size);
                            }
                        }
                        while (cnt > 0);
                        data = list.ToArray();
                        list.Clear();
                    }

                    try
                    {
                        ret = PlistSerializer.ReadCFPlist(data);
                    }
                    catch
                    {
                        ret = null;
                    }
                    return ret;
                }
            }
            return null;
        }

        internal bool SendPrefixedBytes(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            long msg_len = data.Length;
            byte[] _host_to_net = BitConverter.GetBytes(msg_len);
            _host_to_net = BigEndianReader.CopyReversed(_host_to_net, 0, 4);

            if (AMDServiceConnectionSend(serviceHandle, _host_to_net, 4) != 4)
            {
                return false;
            }
            return AMDServiceConnectionSend(serviceHandle, data, msg_len) == msg_len;
        }

        internal bool SendBytes(byte[] data, long size)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            return AMDServiceConnectionSend(serviceHandle, data, size) == size;
        }

        internal static bool SendPlist(IntPtr handle, object data)
        {
            bool isData = data != null;
            bool isList = data is List<object>;
            bool isDict = data is Dictionary<string, object>;
            byte[] _data = null;
            if (isData)
            {
                if (isList || isDict)
                {
                    string xml = PlistSerializer.WriteCFPlist(data);
                    _data = UTF8Encoding.UTF8.GetBytes(xml);
                }
            }

            if (_data == null)
            {
                return false;
            }
            long msg_len = _data.Length;
            byte[] _host_to_net = BitConverter.GetBytes(msg_len);
            _host_to_net = BigEndianReader.CopyReversed(_host_to_net, 0, 4);

            if (AMDServiceConnectionSend(handle, _host_to_net, 4) != 4)
            {
                return false;
            }
            return AMDServiceConnectionSend(handle, _data, _data.Length) == msg_len;
        }

        #endregion

        #region Buffer conversions

        protected static byte[] ReverseBytes(byte[] _data)
        {
            Array.Reverse(_data, 0, _data.Length);
            return _data;
        }

        #endregion

    }
}
