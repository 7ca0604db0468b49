// Part of the host stand-in: the platform's cipher (ICrossEncDec), AES from System.Security.Cryptography.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Rabbit2.Services.CrossInterfaces;

namespace Rabbit2.Host
{
    public class EncDec : ICrossEncDec
    {
        byte[] key;
        byte[] iv;

        // A 256-bit key and a 128-bit IV are made from whatever is given, with SHA-256.
        public void SetKeys(byte[] keyValue, byte[] iVValue)
        {
            key = SHA256.HashData(keyValue);
            iv = SHA256.HashData(iVValue)[..16];
        }

        Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Key = key;
            return aes;
        }

        byte[] Encrypt(byte[] input)
        {
            using (var aes = CreateAes())
                return aes.EncryptCbc(input, iv);
        }

        public byte[] Decrypt(byte[] input)
        {
            using (var aes = CreateAes())
                return aes.DecryptCbc(input, iv);
        }

        public string Encrypt(string text)
        {
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(text)));
        }

        public string Decrypt(string text)
        {
            return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(text)));
        }

        public void EncryptFile(string inputFile, string outputFile)
        {
            File.WriteAllBytes(outputFile, Encrypt(File.ReadAllBytes(inputFile)));
        }

        public void DecryptFile(string inputFile, string outputFile)
        {
            File.WriteAllBytes(outputFile, Decrypt(File.ReadAllBytes(inputFile)));
        }
    }
}
