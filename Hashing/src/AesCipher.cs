using System;
using System.IO;
using System.Security.Cryptography;
namespace Hashing
{
	public sealed class AesCipher
	{
        public AesCipher(byte[] key, byte[] iv)
        {
            this.aes = new AesManaged();
            this.aes.BlockSize = 128;
            this.aes.KeySize = 256;
            this.aes.FeedbackSize = 128;
            this.aes.Key = key;
            this.aes.IV = iv;
        }
        public byte[] Decrypt(byte[] data, int length)
        {
            byte[] result = null;

            this.aes.Mode = CipherMode.CBC;
            this.aes.Padding = PaddingMode.PKCS7;

            try
            {
                using (MemoryStream memoryStream = new MemoryStream(data))
                {
                    using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, aes.CreateDecryptor(aes.Key, aes.IV), CryptoStreamMode.Read))
                    {
                        using (MemoryStream memoryStream2 = new MemoryStream())
                        {
                            byte[] array = new byte[1024];
                            int num;
                            while ((num = cryptoStream.Read(array, 0, array.Length)) > 0)
                            {
                                memoryStream2.Write(array, 0, num);
                            }
                            result = memoryStream2.ToArray();
                            return result;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return result;
            }
        }
        public byte[] Encrypt(byte[] data, int length)
        {
            this.aes.Mode = CipherMode.CBC;
            this.aes.Padding = PaddingMode.PKCS7;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, aes.CreateEncryptor(aes.Key, aes.IV), CryptoStreamMode.Write))
                {
                    cryptoStream.Write(data, 0, data.Length);
                    cryptoStream.FlushFinalBlock();

                    return memoryStream.ToArray();
                }
            }
        }
        public static byte[] DecryptWithKey(byte[] data, byte[] key, byte[] iv, bool removePadding)
        {
            long num = (long)data.Length;
            bool flag = num % 16L != 0L;
            if (flag)
            {
                num = num / 16L * 16L;
                byte[] array = new byte[num];
                Array.Copy(data, 0L, array, 0L, num);
                data = array;
            }
            AesManaged aesManaged = new AesManaged();
            aesManaged.Key = key;
            bool flag2 = iv != null;
            if (flag2)
            {
                aesManaged.IV = iv;
            }
            else
            {
                aesManaged.IV = ZeroIv;
            }
            aesManaged.Mode = CipherMode.CBC;
            aesManaged.Padding = PaddingMode.None;
            byte[] array2 = null;
            using (MemoryStream memoryStream = new MemoryStream(data))
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aesManaged.CreateDecryptor(aesManaged.Key, aesManaged.IV), CryptoStreamMode.Read))
                {
                    using (MemoryStream memoryStream2 = new MemoryStream())
                    {
                        byte[] array3 = new byte[1024];
                        int num2;
                        while ((num2 = cryptoStream.Read(array3, 0, array3.Length)) > 0)
                        {
                            memoryStream2.Write(array3, 0, num2);
                        }
                        array2 = memoryStream2.ToArray();
                    }
                }
            }
            bool flag3 = removePadding;
            if (flag3)
            {
                array2 = AesCipher.RemovePadding(16, array2);
            }
            return array2;
        }
        public static byte[] EncryptWithKey(byte[] data, byte[] key, byte[] iv, bool removePadding)
        {
            AesManaged aesManaged = new AesManaged();
            aesManaged.Key = key;
            bool flag2 = iv != null;
            if (flag2)
            {
                aesManaged.IV = iv;
            }
            else
            {
                aesManaged.IV = ZeroIv;
            }
            aesManaged.Mode = CipherMode.CBC;
            aesManaged.Padding = PaddingMode.PKCS7;
            ICryptoTransform transform = aesManaged.CreateEncryptor(aesManaged.Key, aesManaged.IV);
            byte[] result;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(data, 0, data.Length);
                    cryptoStream.FlushFinalBlock();
                    result = memoryStream.ToArray();
                }
            }
            return result;
        }
        private static byte[] RemovePadding(int blockSize, byte[] data)
        {
            byte[] result = data;
            bool flag = data != null;
            if (flag)
            {
                bool flag2 = data.Length != 0;
                if (flag2)
                {
                    byte b = data[data.Length - 1];
                    int num = (int)b;
                    bool flag3 = num <= blockSize && num <= data.Length;
                    if (flag3)
                    {
                        byte[] array = new byte[num];
                        Array.Copy(data, data.Length - num, array, 0, num);
                        byte[] array2 = new byte[num];
                        for (int i = 0; i < num; i++)
                        {
                            array2[i] = b;
                        }
                        bool flag4 = AesCipher.ByteArraysEqual(array, array2);
                        if (flag4)
                        {
                            result = new byte[data.Length - num];
                            Array.Copy(data, result, result.Length);
                        }
                    }
                }
            }
            return result;
        }
        private static bool ByteArraysEqual(byte[] first, byte[] second)
        {
            bool result;
            if (first == null || second == null)
            {
                result = false;
            }
            else
            {
                bool flag = first.Length != second.Length;
                if (flag)
                {
                    result = false;
                }
                else
                {
                    for (int i = 0; i < first.Length; i++)
                    {
                        bool flag2 = (int)first[i] != (int)second[i];
                        if (flag2)
                        {
                            result = false;
                            return result;
                        }
                    }
                    result = true;
                }
            }
            return result;
        }
        private AesManaged aes;
		public static byte[] ZeroIv = new byte[16];
	}
}
