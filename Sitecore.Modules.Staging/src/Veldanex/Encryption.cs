using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Sitecore.Configuration;

namespace Veldanex
{
    class Encryption
	{
        public static string Encrypt(string pToEncrypt)
        {
            return Encrypt(pToEncrypt, Settings.GetSetting("stagingEncryptionKey", string.Empty));
        }

        public static string Encrypt(string pToEncrypt, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // Put the string into a byte array
            byte[] inputByteArray = Encoding.UTF8.GetBytes(pToEncrypt);
            // Set the secret key for the DES algorithm
            des.Key = Encoding.ASCII.GetBytes(sKey);
            // Set the initialization vector for the DES algorithm
            des.IV = Encoding.ASCII.GetBytes(sKey);
            // Create the stream that will recieve the encrypted data
            MemoryStream os = new MemoryStream();
            // Now create the crypto stream, linking the output to the memory stream and preparing to encrypt
            CryptoStream cs = new CryptoStream(os, des.CreateEncryptor(), CryptoStreamMode.Write);
            // Encrypt the supplied data 
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();

            // Return a string that represents the byte array of the encrypted string
            StringBuilder ret = new StringBuilder();
            foreach (byte b in os.ToArray())
                ret.AppendFormat("{0:X2}", b);

            return ret.ToString();
        }

        public static string Decrypt(string pToDecrypt)
        {
            return Decrypt(pToDecrypt, Settings.GetSetting("stagingEncryptionKey", string.Empty));
        }

        public static string Decrypt(string pToDecrypt, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // Put the string into a byte array
            byte[] inputByteArray = new byte[pToDecrypt.Length / 2];
            for (int x = 0; x < pToDecrypt.Length / 2; x++)
            {
                int i = (Convert.ToInt32(pToDecrypt.Substring(x * 2, 2), 16));
                inputByteArray[x] = (byte)i;
            }

            // Set the secret key for the DES algorithm
            des.Key = Encoding.ASCII.GetBytes(sKey);
            // Set the initialization vector for the DES algorithm
            des.IV = Encoding.ASCII.GetBytes(sKey);
            // Create the stream that will recieve the decrypted data
            MemoryStream os = new MemoryStream();
            // Now create the crypto stream, linking the output to the memory stream and preparing to decrypt
            CryptoStream cs = new CryptoStream(os, des.CreateDecryptor(), CryptoStreamMode.Write);
            // Decrypt the supplied data 
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();

            // Return a string that represents the byte array of the decrypted string
            return Encoding.UTF8.GetString(os.ToArray());
        }
	}
}
