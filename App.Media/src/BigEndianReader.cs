/*
 * Reads big-endian integers from byte arrays. On a little-endian host each reader first copies the
 * needed bytes in reverse order with CopyReversed, then hands them to BitConverter. On a
 * big-endian host it reads the array in place. Callers pass the start offset, and the bytes at
 * that offset must exist.
 */
using System;
using System.Linq;

namespace App.Media
{
    public static class BigEndianReader
    {
        #region Beyond BitConverter

        /// <summary>
        /// For example, the bytes {0x00, 0x01} at startIndex 0 are copied as {0x01, 0x00} on a
        /// little-endian host, and BitConverter then reads that as 1.
        /// </summary>
        public static short ReadInt16(byte[] data, int startIndex)
        {
            if (!BitConverter.IsLittleEndian)
            {
                return BitConverter.ToInt16(data, startIndex);
            }
            else
            {
                return BitConverter.ToInt16(CopyReversed(data, startIndex, 2), 0);
            }
        }

        public static ushort ReadUInt16(byte[] data, int startIndex)
        {
            if (!BitConverter.IsLittleEndian)
            {
                return BitConverter.ToUInt16(data, startIndex);
            }
            else
            {
                return BitConverter.ToUInt16(CopyReversed(data, startIndex, 2), 0);
            }
        }

        public static int ReadInt32(byte[] data, int startIndex)
        {
            if (!BitConverter.IsLittleEndian)
            {
                return BitConverter.ToInt32(data, startIndex);
            }
            else
            {
                return BitConverter.ToInt32(CopyReversed(data, startIndex, 4), 0);
            }
        }

        public static uint ReadUInt32(byte[] data, int startIndex)
        {
            if (!BitConverter.IsLittleEndian)
            {
                return BitConverter.ToUInt32(data, startIndex);
            }
            else
            {
                return BitConverter.ToUInt32(CopyReversed(data, startIndex, 4), 0);
            }
        }

        public static long ReadInt64(byte[] data, int startIndex)
        {
            if (!BitConverter.IsLittleEndian)
            {
                return BitConverter.ToInt64(data, startIndex);
            }
            else
            {
                return BitConverter.ToInt64(CopyReversed(data, startIndex, 8), 0);
            }
        }

        /// <summary>
        /// Returns everything from startIndex to the end of the array as a new array. On a
        /// little-endian host that tail is reversed, so {1, 2, 3} from index 1 yields {3, 2}.
        /// </summary>
        public static byte[] GetBigEndianBytes(byte[] data, int startIndex)
        {
            if (!BitConverter.IsLittleEndian)
            {
                return data.Skip(startIndex).ToArray();
            }
            else
            {
                return CopyReversed(data, startIndex, data.Length - startIndex);
            }
        }

        /// <summary>
        /// Copies length bytes starting at startIndex into a new array, filling it from the back so
        /// the order is reversed. The source array is left unchanged, and startIndex + length must
        /// not exceed data.Length.
        /// </summary>
        public static byte[] CopyReversed(byte[] data, int startIndex, int length)
        {
            int reversedIndex = length;
            byte[] reversed = new byte[length];
            for (int i = startIndex; i < startIndex + length; i++)
            {
                reversed[--reversedIndex] = data[i];
            }
            return reversed;
        }

        #endregion
    }
}
