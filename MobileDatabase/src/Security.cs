/*
 * Encrypts and decrypts strings with Rijndael, using one static key and IV for every call. Encrypt
 * writes the text through a StreamWriter into a CryptoStream and returns the cipher bytes as
 * Base64. Decrypt reverses each step, so its input must come from Encrypt with the same key and
 * IV.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace MobileDatabase
{
	public static class Security
	{
        static Byte[] CryptoKey = Encoding.UTF8.GetBytes("CRYPTO_KEY_HERE!");
        static Byte[] CryptoIV = Encoding.UTF8.GetBytes("CRYPTO_IV_HERE!!");

        public static string Encrypt(string ClearText)
        {
            MemoryStream mstrm = new MemoryStream();
            RijndaelManaged Algorithm = new RijndaelManaged();

            CryptoStream crstrm = new CryptoStream(mstrm,
                Algorithm.CreateEncryptor(CryptoKey, CryptoIV), CryptoStreamMode.Write);

            StreamWriter wrtr = new StreamWriter(crstrm);
            wrtr.Write(ClearText);
            // Closing the writer flushes it and the CryptoStream, which writes the final padded
            // block. ToArray on a closed MemoryStream still returns its bytes.
            wrtr.Close();

            return Convert.ToBase64String(mstrm.ToArray());
        }


        public static string Decrypt(string EncryptedData)
        {
            // Input that is not Base64 throws FormatException here; the wrong bytes or key fail
            // when the decryptor reads them.
            MemoryStream mstrm = new MemoryStream(Convert.FromBase64String(EncryptedData));
            RijndaelManaged Algorithm = new RijndaelManaged();

            CryptoStream crstrm = new CryptoStream(mstrm,
                Algorithm.CreateDecryptor(CryptoKey, CryptoIV), CryptoStreamMode.Read);

            StreamReader rdr = new StreamReader(crstrm);
            return rdr.ReadToEnd();
        }
	}
}
