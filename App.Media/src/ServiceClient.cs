/*
 * Moves bytes and property lists over an open device service connection through native send and
 * receive calls. Framed messages carry a 4-byte big-endian length followed by that many payload
 * bytes. The instance methods use the stored serviceHandle, while ReceivePlist and SendPlist take
 * a connection handle as an argument. When a native receive returns fewer bytes than asked for,
 * the receive paths keep reading the remainder in a loop. Failures come back as null or false
 * rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace App.Media
{
    public class ServiceClient
    {
        /// <summary>
        /// The device this connection belongs to, exposed through the Device property.
        /// </summary>
        protected AppleDevice device;
        /// <summary>
        /// Native connection handle passed to every send and receive made by the instance methods;
        /// IntPtr.Zero until a subclass constructor supplies one.
        /// </summary>
        protected IntPtr serviceHandle = IntPtr.Zero;

        /// <summary>
        /// Protected, so only derived service types can build a client around a handle they have
        /// already opened.
        /// </summary>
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

        /// <summary>
        /// Callers read the returned int as a byte count: a value equal to the requested size means
        /// the transfer completed, and zero or less means nothing was transferred.
        /// </summary>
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
            // Zero or negative sizes return null without touching the connection.
            if (size <= 0) return null;
            byte[] buffer;
            int received = 0;

            try
            {
                buffer = new byte[size];
                // Pauses the thread for one millisecond before the first receive.
                System.Threading.Thread.Sleep(1);
                received = AMDServiceConnectionReceive(serviceHandle, buffer, size);
            }
            catch
            {
                buffer = null;
            }

            // Returns null when the buffer could not be allocated, the receive threw, or the first
            // receive delivered nothing.
            if (buffer == null || buffer.Length == 0 || received <= 0)
            {
                return null;
            }
            else if (received == size)
            {
                return buffer;
            }
            else
            {
                // Partial read: the bytes received so far are collected into the list, and the
                // remainder is then requested. For example, asking for 100 and getting 60 appends
                // 60 bytes and then asks for 40; if those 40 arrive, the loop breaks with 100
                // bytes.
                List<byte> list = new List<byte>();
                do
                {
                    if (size > received)
                    {
                        for (int i = 0; i < received; i++)
                        {
                            list.Add(buffer[i]);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < size; i++)
                        {
                            list.Add(buffer[i]);
                        }
                    }

                    if (received == size)
                    {
                        break;
                    }
                    else
                    {
                        size = size - received;
                        buffer = new byte[size];
                        received = AMDServiceConnectionReceive(serviceHandle, buffer, size);
                    }
                }
                while (received > 0);
                buffer = list.ToArray();
                list.Clear();
                return buffer;
            }
        }

        internal byte[] ReceivePrefixedBytes()
        {
            byte[] data = new byte[4];
            // Reads the 4-byte length prefix. Anything other than exactly 4 bytes returns null.
            if (AMDServiceConnectionReceive(serviceHandle, data, 4) == 4)
            {
                // Turns the big-endian prefix into host order on a little-endian host: {0, 0,
                // 0x01, 0x2C} becomes {0x2C, 0x01, 0, 0}, which reads as 300.
                Array.Reverse(data, 0, data.Length);

                int size = BitConverter.ToInt32(data, 0);
                int received = 0;
                // A zero or negative length returns null rather than an empty array.
                if (size > 0)
                {
                    try
                    {
                        data = new byte[size];
                        received = AMDServiceConnectionReceive(serviceHandle, data, size);
                    }
                    catch
                    {
                        data = null;
                    }
                    if (data == null || received <= 0)
                    {
                        return null;
                    }

                    // Keeps receiving the missing tail until the total reaches the declared length
                    // or a receive returns nothing, accumulating the pieces in order.
                    if (received != size)
                    {
                        List<byte> list = new List<byte>();
                        do
                        {
                            for (int i = 0; i < received; i++)
                            {
                                list.Add(data[i]);
                            }

                            if (received == size)
                            {
                                break;
                            }
                            else
                            {
                                size = size - received;
                                data = new byte[size];
                                received = AMDServiceConnectionReceive(serviceHandle, data, size);
                            }
                        }
                        while (received > 0);
                        data = list.ToArray();
                    }
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same length-prefixed framing as ReceivePrefixedBytes, but on the handle it is
        /// given, and then parses the payload as a property list.
        /// </summary>
        internal static object ReceivePlist(IntPtr handle)
        {
            object plist;

            byte[] data = new byte[4];
            if (AMDServiceConnectionReceive(handle, data, 4) == 4)
            {
                Array.Reverse(data, 0, data.Length);

                int size = BitConverter.ToInt32(data, 0);
                int received = 0;
                if (size > 0)
                {
                    try
                    {
                        data = new byte[size];
                        received = AMDServiceConnectionReceive(handle, data, size);
                    }
                    catch
                    {
                        data = null;
                    }
                    if (data == null || received <= 0)
                    {
                        return null;
                    }

                    if (received != size)
                    {
                        List<byte> list = new List<byte>();
                        do
                        {
                            for (int i = 0; i < received; i++)
                            {
                                list.Add(data[i]);
                            }

                            if (received == size)
                            {
                                break;
                            }
                            else
                            {
                                size = size - received;
                                data = new byte[size];
                                received = AMDServiceConnectionReceive(handle, data, size);
                            }
                        }
                        while (received > 0);
                        data = list.ToArray();
                        list.Clear();
                    }

                    // A payload that PlistSerializer cannot parse yields null, the same result as
                    // a failed receive.
                    try
                    {
                        plist = PlistSerializer.ReadCFPlist(data);
                    }
                    catch
                    {
                        plist = null;
                    }
                    return plist;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false for null or empty data, so a zero-length frame is never sent.
        /// </summary>
        internal bool SendPrefixedBytes(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            long length = data.Length;
            // GetBytes on a long gives 8 bytes. On a little-endian host, reversing the first 4
            // yields the low 32 bits in big-endian order, so a length of 300 is sent as {0, 0,
            // 0x01, 0x2C}.
            byte[] lengthBytes = BitConverter.GetBytes(length);
            lengthBytes = BigEndianReader.CopyReversed(lengthBytes, 0, 4);

            // The prefix must go out in full before the payload; if it does not, nothing more is
            // sent.
            if (AMDServiceConnectionSend(serviceHandle, lengthBytes, 4) != 4)
            {
                return false;
            }
            return AMDServiceConnectionSend(serviceHandle, data, length) == length;
        }

        /// <summary>
        /// Sends the first size bytes of data unframed, and succeeds only when the native call
        /// reports exactly size bytes sent.
        /// </summary>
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
            // Only List<object> and Dictionary<string, object> values are serialized. Any other
            // type, or null, leaves plistBytes null and the method returns false without sending.
            bool isData = data != null;
            bool isList = data is List<object>;
            bool isDict = data is Dictionary<string, object>;
            byte[] plistBytes = null;
            if (isData)
            {
                if (isList || isDict)
                {
                    // The serialized text is sent as UTF-8 bytes, and the length prefix counts
                    // those bytes, not the characters.
                    string xml = PlistSerializer.WriteCFPlist(data);
                    plistBytes = UTF8Encoding.UTF8.GetBytes(xml);
                }
            }

            if (plistBytes == null)
            {
                return false;
            }
            long length = plistBytes.Length;
            byte[] lengthBytes = BitConverter.GetBytes(length);
            lengthBytes = BigEndianReader.CopyReversed(lengthBytes, 0, 4);

            if (AMDServiceConnectionSend(handle, lengthBytes, 4) != 4)
            {
                return false;
            }
            // Returns true only when the whole payload was reported sent after a complete 4-byte
            // prefix.
            return AMDServiceConnectionSend(handle, plistBytes, plistBytes.Length) == length;
        }

        #endregion

        #region Buffer conversions

        /// <summary>
        /// Reverses the given array in place and returns that same array, so the caller's buffer is
        /// changed as well.
        /// </summary>
        protected static byte[] ReverseBytes(byte[] plistBytes)
        {
            Array.Reverse(plistBytes, 0, plistBytes.Length);
            return plistBytes;
        }

        #endregion

    }
}
