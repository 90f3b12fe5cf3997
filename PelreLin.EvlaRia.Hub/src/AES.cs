/*
 * Encrypts and decrypts byte arrays under a password. Encrypt hashes the password with SHA-256,
 * puts a random salt in front of the data, and encrypts the result with 256-bit AES in CBC mode.
 * Decrypt hashes the password the same way, decrypts, and drops the same number of leading bytes.
 * The key, the IV and the salt length all come from PBKDF2 over the hashed password, so both
 * directions need identical password bytes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace PelreLin.EvlaRia.Hub
{
    public static class AES
    {
        public static byte[] Encrypt(byte[] dataBytes, byte[] passwordBytes)
        {
            if (dataBytes == null)
            {
                throw new ArgumentNullException(nameof(dataBytes));
            }

            using (var sha256 = SHA256.Create())
            {
                // Every later step uses this 32-byte hash. A null password makes ComputeHash throw
                // ArgumentNullException.
                passwordBytes = sha256.ComputeHash(passwordBytes);
                // The salt length is 0 to 38 bytes and is fixed for each password, so Decrypt can
                // recompute it instead of reading it from the ciphertext.
                var saltBytes = GetRandomBytes(GetSaltSize(passwordBytes));
                // The plaintext is laid out as the random salt followed by the data.
                var bytes = new byte[saltBytes.Length + dataBytes.Length];
                for (int i = 0; i < saltBytes.Length; i++)
                {
                    bytes[i] = saltBytes[i];
                }
                for (int i = 0; i < dataBytes.Length; i++)
                {
                    bytes[i + saltBytes.Length] = dataBytes[i];
                }
                return AES_Encrypt(bytes, passwordBytes);
            }
        }

        public static byte[] Decrypt(byte[] encryptedBytes, byte[] passwordBytes)
        {
            using (var sha256 = SHA256.Create())
            {
                passwordBytes = sha256.ComputeHash(passwordBytes);
                byte[] decryptedBytes = AES_Decrypt(encryptedBytes, passwordBytes);
                int saltSize = GetSaltSize(passwordBytes);
                // Plaintext shorter than the recomputed salt length gives a negative array size,
                // which throws OverflowException.
                byte[] dataBytes = new byte[decryptedBytes.Length - saltSize];
                for (int i = saltSize; i < decryptedBytes.Length; i++)
                {
                    dataBytes[i - saltSize] = decryptedBytes[i];
                }

                return dataBytes;
            }
        }

        private static bool InitializeSymmetricAlgorithm(SymmetricAlgorithm algorithm, byte[] passwordBytes)
        {
            if (passwordBytes == null || algorithm == null)
            {
                return false;
            }

            algorithm.KeySize = 256;
            algorithm.BlockSize = 128;
            // The hashed password serves as both password and salt, with 1000 iterations. Key
            // takes the first 32 bytes and IV the next 16 from the same stream, so swapping these
            // two calls swaps the key and IV bytes.
            using (var derivedBytes = new Rfc2898DeriveBytes(passwordBytes, passwordBytes, 1000))
            {
                algorithm.Key = derivedBytes.GetBytes(algorithm.KeySize / 8);
                algorithm.IV = derivedBytes.GetBytes(algorithm.BlockSize / 8);
            }

            Type type = algorithm.GetType();
            // Walks up from the concrete type to SymmetricAlgorithm, then writes its non-public
            // ModeValue field directly instead of going through the Mode property.
            while (type != typeof(SymmetricAlgorithm) && type != typeof(object))
            {
                type = type.BaseType;
            }

            if (type == typeof(SymmetricAlgorithm))
            {
                FieldInfo modeValue = type.GetField("ModeValue", BindingFlags.NonPublic | BindingFlags.Instance);
                modeValue.SetValue(algorithm, CipherMode.CBC);
            }

            return true;
        }

        private static byte[] AES_Encrypt(byte[] bytesToBeEncrypted, byte[] passwordBytes)
        {
            byte[] encryptedBytes = null;
            using (var memoryStream = new MemoryStream())
            {
                using (var rijndaelManaged = new RijndaelManaged())
                {
                    if (InitializeSymmetricAlgorithm(rijndaelManaged, passwordBytes))
                    {
                        using (var cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
                            // Closing flushes the final padded block into memoryStream; calling
                            // ToArray before this would miss that block.
                            cryptoStream.Close();
                        }
                        encryptedBytes = memoryStream.ToArray();
                    }
                }
            }

            return encryptedBytes;
        }

        private static int GetSaltSize(byte[] passwordBytes)
        {
            using (var derivedBytes = new Rfc2898DeriveBytes(passwordBytes, passwordBytes, 1000))
            {
                var sb = new StringBuilder();
                var derivedSaltBytes = derivedBytes.GetBytes(2);
                for (int i = 0; i < derivedSaltBytes.Length; i++)
                {
                    // Each byte is written as decimal text and CalcSaltSize sums the digits. For
                    // example, bytes 12 and 205 give "12205", so 1+2+2+0+5 = 10. A byte's digit
                    // sum is at most 19 (199), hence the range 0 to 38.
                    sb.Append(Convert.ToInt32(derivedSaltBytes[i]).ToString());
                }
                var saltSize = CalcSaltSize(sb);
                sb.Clear();

                return saltSize;
            }
        }

        private static int CalcSaltSize(StringBuilder stringBuilder)
        {
            int saltSize = 0;
            string sb = stringBuilder.ToString();
            for (int i = 0; i < sb.Length; i++)
            {
                char c = sb[i];
                saltSize += Convert.ToInt32(c.ToString());
            }

            return saltSize;
        }

        private static byte[] GetRandomBytes(int length)
        {
            var bytes = new byte[length];
            var rng = RandomNumberGenerator.Create();
            rng.GetBytes(bytes);

            return bytes;
        }

        private static byte[] AES_Decrypt(byte[] bytesToBeDecrypted, byte[] passwordBytes)
        {
            byte[] decryptedBytes = null;
            using (var memoryStream = new MemoryStream())
            {
                using (var rijndaelManaged = new RijndaelManaged())
                {
                    if (InitializeSymmetricAlgorithm(rijndaelManaged, passwordBytes))
                    {
                        // With the default PKCS7 padding, a wrong password usually fails at Close
                        // with a CryptographicException.
                        using (var cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
                            cryptoStream.Close();
                        }
                        decryptedBytes = memoryStream.ToArray();
                    }
                }
            }

            return decryptedBytes;
        }
    }
}
