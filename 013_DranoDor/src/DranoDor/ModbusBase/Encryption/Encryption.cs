using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace DranoDor.ModbusBase.Encryption
{
    public static class Encryption
    {
        private static byte[] Key = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }; // placeholder key
        private static byte[] IV = { 0xF0, 0xF1, 0xF2, 0xF3, 0xF4, 0xF5, 0xF6, 0xF7, 0xF8, 0xF9, 0xFA, 0xFB, 0xFC, 0xFD, 0xFE, 0xFF };

        public static byte[] encrypt(byte[] plain)
        {
            byte[] encrypted;

            using (var stream = new MemoryStream())
            {
                using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
                {
                    aesAlg.Mode = CipherMode.ECB;
                    aesAlg.Padding = PaddingMode.Zeros;

                    using (CryptoStream crypto = new CryptoStream(stream, aesAlg.CreateEncryptor(Key, IV), CryptoStreamMode.Write))
                    {
                        crypto.Write(plain, 0, plain.Length);
                    }

                    encrypted = stream.ToArray();
                }
            }

            return encrypted;
        }

        public static byte[] decrypt(byte[] encrypted)
        {
            byte[] plain;
            int count;
            byte[] decrypted;

            using (var stream2 = new MemoryStream(encrypted))
            {
                using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
                {
                    aesAlg.Mode = CipherMode.ECB;
                    aesAlg.Padding = PaddingMode.Zeros;

                    using (CryptoStream crypto = new CryptoStream(stream2, aesAlg.CreateDecryptor(Key, IV), CryptoStreamMode.Read))
                    {
                        plain = new byte[encrypted.Length];
                        count = 0;
                        int read;
                        while (count < plain.Length && (read = crypto.Read(plain, count, plain.Length - count)) > 0)
                            count += read;
                    }
                }
            }

            decrypted = new byte[count];
            Array.Copy(plain, decrypted, count);
            return decrypted;
        }
    }
}
