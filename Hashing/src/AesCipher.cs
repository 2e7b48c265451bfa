/*
 * Encrypts and decrypts byte arrays with AES in CBC mode, in two ways. An instance keeps one key
 * and IV for PKCS7-padded Encrypt and Decrypt, while the static EncryptWithKey and DecryptWithKey
 * build a fresh cipher on every call. Both directions push the data through a CryptoStream over a
 * MemoryStream and collect the output into a new array. DecryptWithKey turns off built-in padding,
 * trims its input to whole 16-byte blocks, and can then strip PKCS7-style padding itself through
 * RemovePadding, which uses ByteArraysEqual. When the static methods get a null IV, they use the
 * shared ZeroIv array.
 */
using System;
using System.IO;
using System.Security.Cryptography;
namespace Hashing
{
	public sealed class AesCipher
	{
        /// <summary>
        /// The Key and IV setters throw unless the key is 16, 24 or 32 bytes and the IV is 16
        /// bytes. FeedbackSize has no effect in the CBC mode that the methods select.
        /// </summary>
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

            // Mode and padding are set again on every call because the single AesManaged instance
            // is shared with Encrypt.
            this.aes.Mode = CipherMode.CBC;
            this.aes.Padding = PaddingMode.PKCS7;

            try
            {
                using (MemoryStream memoryStream = new MemoryStream(data))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(aes.Key, aes.IV), CryptoStreamMode.Read))
                    {
                        using (MemoryStream decryptedStream = new MemoryStream())
                        {
                            byte[] buffer = new byte[1024];
                            int bytesRead;
                            // Reads in 1024-byte chunks until Read returns 0. The padding of the
                            // final block is checked and removed during these reads.
                            while ((bytesRead = cryptoStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                decryptedStream.Write(buffer, 0, bytesRead);
                            }
                            result = decryptedStream.ToArray();
                            return result;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception ends here with null, for example a wrong key, bad padding or input
                // that is not a multiple of 16 bytes. Callers must therefore check for null.
                return result;
            }
        }
        public byte[] Encrypt(byte[] data, int length)
        {
            this.aes.Mode = CipherMode.CBC;
            this.aes.Padding = PaddingMode.PKCS7;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(aes.Key, aes.IV), CryptoStreamMode.Write))
                {
                    cryptoStream.Write(data, 0, data.Length);
                    // The last padded block is only written by FlushFinalBlock. The output length
                    // is data.Length / 16 * 16 + 16, so 20 bytes give 32 and 16 bytes also give
                    // 32.
                    cryptoStream.FlushFinalBlock();

                    return memoryStream.ToArray();
                }
            }
        }
        public static byte[] DecryptWithKey(byte[] data, byte[] key, byte[] iv, bool removePadding)
        {
            long length = data.Length;
            // Unpadded CBC can only decrypt full blocks, so trailing bytes past the last whole
            // block are dropped. For example, 37 bytes become 37 / 16 * 16 = 32.
            if (length % 16L != 0L)
            {
                length = length / 16L * 16L;
                byte[] wholeBlocks = new byte[length];
                Array.Copy(data, 0L, wholeBlocks, 0L, length);
                data = wholeBlocks;
            }
            AesManaged aesManaged = new AesManaged();
            aesManaged.Key = key;
            if (iv != null)
            {
                aesManaged.IV = iv;
            }
            else
            {
                aesManaged.IV = ZeroIv;
            }
            aesManaged.Mode = CipherMode.CBC;
            // No padding is stripped by the decryptor, so the output is as long as the trimmed
            // input. Stripping is left to the removePadding step below.
            aesManaged.Padding = PaddingMode.None;
            byte[] decrypted = null;
            using (MemoryStream memoryStream = new MemoryStream(data))
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aesManaged.CreateDecryptor(aesManaged.Key, aesManaged.IV), CryptoStreamMode.Read))
                {
                    using (MemoryStream decryptedStream = new MemoryStream())
                    {
                        byte[] buffer = new byte[1024];
                        int bytesRead;
                        while ((bytesRead = cryptoStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            decryptedStream.Write(buffer, 0, bytesRead);
                        }
                        decrypted = decryptedStream.ToArray();
                    }
                }
            }
            if (removePadding)
            {
                decrypted = AesCipher.RemovePadding(16, decrypted);
            }
            return decrypted;
        }
        public static byte[] EncryptWithKey(byte[] data, byte[] key, byte[] iv, bool removePadding)
        {
            AesManaged aesManaged = new AesManaged();
            aesManaged.Key = key;
            if (iv != null)
            {
                aesManaged.IV = iv;
            }
            else
            {
                aesManaged.IV = ZeroIv;
            }
            aesManaged.Mode = CipherMode.CBC;
            aesManaged.Padding = PaddingMode.PKCS7;
            // This is a new CBC cipher with PKCS7 padding on every call, so the result is always
            // whole blocks. DecryptWithKey with the same key and IV and removePadding set returns
            // the original bytes.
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
            if (data != null)
            {
                if (data.Length != 0)
                {
                    // The last byte gives the padding length n. Bytes are stripped only if n is at
                    // most blockSize and at most data.Length, and the last n bytes all equal n.
                    // For example, 32 bytes ending in 03 03 03 return 29 bytes. If a check fails,
                    // the input array itself is returned. A last byte of 0 passes with n = 0 and
                    // yields an equal-length copy.
                    byte paddingByte = data[data.Length - 1];
                    int paddingLength = paddingByte;
                    if (paddingLength <= blockSize && paddingLength <= data.Length)
                    {
                        byte[] padding = new byte[paddingLength];
                        Array.Copy(data, data.Length - paddingLength, padding, 0, paddingLength);
                        byte[] expectedPadding = new byte[paddingLength];
                        for (int i = 0; i < paddingLength; i++)
                        {
                            expectedPadding[i] = paddingByte;
                        }
                        if (AesCipher.ByteArraysEqual(padding, expectedPadding))
                        {
                            result = new byte[data.Length - paddingLength];
                            Array.Copy(data, result, result.Length);
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns false if either array is null or the lengths differ. Otherwise it compares byte
        /// by byte and stops at the first mismatch.
        /// </summary>
        private static bool ByteArraysEqual(byte[] first, byte[] second)
        {
            bool result;
            if (first == null || second == null)
            {
                result = false;
            }
            else
            {
                if (first.Length != second.Length)
                {
                    result = false;
                }
                else
                {
                    for (int i = 0; i < first.Length; i++)
                    {
                        if (first[i] != second[i])
                        {
                            return false;
                        }
                    }
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Shared by Encrypt and Decrypt; each of them resets the mode and padding before use.
        /// </summary>
        private AesManaged aes;
		/// <summary>
		/// The static methods use this as the IV when they are given a null iv.
		/// </summary>
		public static byte[] ZeroIv = new byte[16];
	}
}
