/*
 * DES encryption with a key built from an int, in two forms. The byte-array methods stream data
 * through a CryptoStream in chunks with zero padding. The string methods use the provider's
 * default padding and carry the ciphertext as Base64. Because the padding differs, data must be
 * decrypted by the method of the same form that encrypted it.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace VelteRex
{
    /// <summary>
    /// Encrypt Utils 
    /// </summary>
    public class EncryptUtils
    {
        #region DES Default Configurations

        /// <summary>
        /// Chunk size for copying source bytes into the CryptoStream.
        /// </summary>
        private const int BufferLength = 8192;

        /// <summary>
        /// DES initial vector
        /// </summary>
        private static byte[] DesIV = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        #endregion

        /// <summary>
        /// Encrypt data 
        /// </summary>
        /// <param name="src">source data that want to be encrypted</param>
        /// <param name="key">the key must be 64-bit</param>
        /// <returns></returns>
        public static byte[] Encrypt(byte[] src, int key)
        {
            // X8 gives exactly eight hex digits for any int, negatives included, so Substring
            // keeps the whole string. For example, 255 becomes "000000FF", whose eight ASCII bytes
            // form the 64-bit key.
            string strKey = key.ToString("X8");
            byte[] bKey = Encoding.UTF8.GetBytes(strKey.Substring(0, 8));

            MemoryStream ms = new MemoryStream(src);
            MemoryStream msEncrypt = new MemoryStream();
            // Setting the length does not move the position, so the encrypted bytes are written
            // from offset 0 over the preset length.
            msEncrypt.SetLength(ms.Length);

            byte[] aBuf = new byte[BufferLength];
            Int64 l64ByteOpened = 0;
            Int64 l64TotalByteToRead = ms.Length;
            int iByteReadCount;

            DES des = new DESCryptoServiceProvider();
            // Zero padding rounds the output up to a multiple of 8 bytes; a 10-byte input becomes
            // 16 bytes.
            des.Padding = PaddingMode.Zeros;
            CryptoStream cs = new CryptoStream(msEncrypt, des.CreateEncryptor(bKey, EncryptUtils.DesIV), CryptoStreamMode.Write);
            while (l64ByteOpened < l64TotalByteToRead)
            {
                iByteReadCount = ms.Read(aBuf, 0, aBuf.Length);
                cs.Write(aBuf, 0, iByteReadCount);
                l64ByteOpened += iByteReadCount;
            }

            // Closing the CryptoStream flushes the final block and also closes msEncrypt; ToArray
            // still works on a closed MemoryStream.
            cs.Close();
            msEncrypt.Close();
            ms.Close();

            return msEncrypt.ToArray();
        }

        /// <summary>
        /// Decrypt data 
        /// </summary>
        /// <param name="src">source data that want to be decrypted</param>
        /// <param name="key">the key must be 64-bit</param>
        /// <returns></returns>
        public static byte[] Decrypt(byte[] src, int key)
        {
            string strKey = key.ToString("X8");
            byte[] bKey = Encoding.UTF8.GetBytes(strKey.Substring(0, 8));

            MemoryStream ms = new MemoryStream(src);
            MemoryStream msDecrypt = new MemoryStream();
            // Zero padding is not removed on the way back, so 10 bytes that were encrypted come
            // back as 16 bytes, and callers must know the real length.
            msDecrypt.SetLength(ms.Length);

            byte[] aBuf = new byte[BufferLength];
            Int64 l64ByteOpened = 0;
            Int64 l64TotalByteToRead = ms.Length;
            int iByteReadCount;

            DES des = new DESCryptoServiceProvider();
            des.Padding = PaddingMode.Zeros;
            CryptoStream cs = new CryptoStream(msDecrypt, des.CreateDecryptor(bKey, EncryptUtils.DesIV), CryptoStreamMode.Write);
            while (l64ByteOpened < l64TotalByteToRead)
            {
                iByteReadCount = ms.Read(aBuf, 0, aBuf.Length);
                cs.Write(aBuf, 0, iByteReadCount);
                l64ByteOpened += iByteReadCount;
            }

            cs.Close();
            msDecrypt.Close();
            ms.Close();

            return msDecrypt.ToArray();
        }

        public static string Encrypt(string val, int key)
        {
            // Null or empty input gives null rather than an encrypted empty string.
            if (string.IsNullOrEmpty(val))
                return null;

            string retVal = null;
            string strKey = key.ToString("X8");
            byte[] bKey = Encoding.UTF8.GetBytes(strKey.Substring(0, 8));

            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(val);
                des.Key = bKey;
                des.IV = EncryptUtils.DesIV;

                using (MemoryStream stm = new MemoryStream())
                {
                    using (CryptoStream stmCryp = new CryptoStream(stm, des.CreateEncryptor(),
                        CryptoStreamMode.Write))
                    {
                        stmCryp.Write(inputBytes, 0, inputBytes.Length);
                        // FlushFinalBlock writes the padded last block before the buffer is read;
                        // without it the tail would be missing from the Base64 text.
                        stmCryp.FlushFinalBlock();
                        retVal = Convert.ToBase64String(stm.ToArray());
                    }
                }
            }

            return retVal;
        }

        public static string Decrypt(string val, int key)
        {
            if (string.IsNullOrEmpty(val))
                return null;

            string retVal = null;
            string strKey = key.ToString("X8");
            byte[] bKey = Encoding.UTF8.GetBytes(strKey.Substring(0, 8));

            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                // Throws FormatException if val is not valid Base64. A wrong key usually fails in
                // FlushFinalBlock with a CryptographicException from the padding check.
                byte[] inputBytes = Convert.FromBase64String(val);
                des.Key = bKey;
                des.IV = EncryptUtils.DesIV;

                using (MemoryStream stm = new MemoryStream())
                {
                    using (CryptoStream stmCryp = new CryptoStream(stm, des.CreateDecryptor(),
                        CryptoStreamMode.Write))
                    {
                        stmCryp.Write(inputBytes, 0, inputBytes.Length);
                        stmCryp.FlushFinalBlock();
                        retVal = Encoding.UTF8.GetString(stm.ToArray());
                    }
                }
            }

            return retVal;
        }
    }
}
