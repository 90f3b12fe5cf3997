/*
 * Turns Base64 text back into a string with AES. The key and IV both come from one
 * Rfc2898DeriveBytes stream, which is fed a key string and a salt that the class builds itself.
 * The decrypted bytes are read as UTF-16.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PelreLin.EvlaRia.Hub.Core.Logon.Cryption
{
    public static class Decryptor
    {
        /// <summary>
        /// Decrypt a string
        /// </summary>
        /// <param name="cipherText">Encrypted string (Base64 format)</param>
        /// <returns>Decrypted string</returns>
        public static string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }

            // Spaces are turned back into '+', since a '+' in Base64 text can become a space after
            // URL or form decoding.
            cipherText = cipherText.Replace(" ", "+");
            // Throws FormatException when the text is not valid Base64.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);

            using (Aes aes = Aes.Create())
            {
                var salt = LoadSalt(SaltLength, 2);
                var pdb = new Rfc2898DeriveBytes(LoadDecryptionKey(3), salt);

                aes.Key = pdb.GetBytes(KeySize);
                // Both values are read in turn from one derived stream: the first 32 bytes become
                // the key and the next 16 the IV, so swapping these two calls changes both.
                aes.IV = pdb.GetBytes(IVSize);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(cipherBytes, 0, cipherBytes.Length);
                        // Closing writes out the final block and strips the padding before ms is
                        // read; a wrong key or bad padding throws CryptographicException here.
                        cs.Close();
                    }

                    cipherText = Encoding.Unicode.GetString(ms.ToArray());
                }
            }

            return cipherText;
        }

        const int KeySize = 32;       // 256 bits key length;
        const int IVSize = 16;        // 128 bits IV Length;

        const int SaltLength = 13;

        /// <summary>
        /// Load Decryption Key
        /// </summary>
        private static string LoadDecryptionKey(int count)
        {
            // The first count chars and the last count chars are two runs of consecutive character
            // codes; the byte counter keeps count below 256.
            char[] charArr = new char[count * 2];
            for (byte i = 0; i < count; i++)
            {
                charArr[i] = (char)(97 + i);
                charArr[count + i] = (char)(49 + i);
            }

            return new string(charArr);
        }

        /// <summary>
        /// Load Salt
        /// </summary>
        private static byte[] LoadSalt(int length, int span)
        {
            byte[] salt = new byte[length];
            byte[] saltArr = { 1, 0, 2, 0, 3, 0, 4, 0, 5, 0, 6, 0, 7, 0, 8, 0, 9, 0, 10, 0, 11, 0, 12, 0, 13, 0 };

            for (int i = 0; i < length; i++)
            {
                // Takes every span-th entry, offset by one; span*i+1 must stay below 26, so with
                // span 2 the length can be at most 13 (i=12 gives index 25).
                salt[i] = saltArr[span * i + 1];
            }

            return salt;
        }
    }
}
