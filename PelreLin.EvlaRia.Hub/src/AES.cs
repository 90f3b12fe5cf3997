using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace PelreLin.EvlaRia.Hub
{
    using System.Windows.Media.Animation;

    public static class AES
    {
        public static byte[] Encrypt(byte[] dataBytes, byte[] pBytes)
        {
            if (dataBytes == null)
            {
                throw new ArgumentNullException(nameof(dataBytes));
            }

            using (var sha256 = SHA256.Create())
            {
                pBytes = sha256.ComputeHash(pBytes);
                var saltBytes = GetRandomBytes(GetSaltSize(pBytes));
                var bytes = new byte[saltBytes.Length + dataBytes.Length];
                for (int i = 0; i < saltBytes.Length; i++)
                {
                    bytes[i] = saltBytes[i];
                }
                for (int i = 0; i < dataBytes.Length; i++)
                {
                    bytes[i + saltBytes.Length] = dataBytes[i];
                }
                byte[] bytesEncrypted = AES_Encrypt(bytes, pBytes);

                return bytesEncrypted;
            }
        }

        public static byte[] Decrypt(byte[] decryptBytes, byte[] pBytes)
        {
            using (var sha256 = SHA256.Create())
            {
                pBytes = sha256.ComputeHash(pBytes);
                byte[] decrypBytes = AES_Decrypt(decryptBytes, pBytes);
                int saltSize = GetSaltSize(pBytes);
                byte[] bytes1 = new byte[decrypBytes.Length - saltSize];
                for (int i = saltSize; i < decrypBytes.Length; i++)
                {
                    bytes1[i - saltSize] = decrypBytes[i];
                }

                return bytes1;
            }
        }

        private static bool InitializeSymmetricAlgorithm(SymmetricAlgorithm rijndaelManaged, byte[] passwordBytes)
        {
            if (passwordBytes == null || rijndaelManaged == null)
            {
                return false;
            }

            rijndaelManaged.KeySize = 256;
            rijndaelManaged.BlockSize = 128;
            using (var derivedBytes = new Rfc2898DeriveBytes(passwordBytes, passwordBytes, 1000))
            {
                rijndaelManaged.Key = derivedBytes.GetBytes(rijndaelManaged.KeySize / 8);
                rijndaelManaged.IV = derivedBytes.GetBytes(rijndaelManaged.BlockSize / 8);
            }

            Type type = rijndaelManaged.GetType();
            while (type != typeof(SymmetricAlgorithm) && type != typeof(object))
            {
                type = type.BaseType;
            }

            if (type == typeof(SymmetricAlgorithm))
            {
                FieldInfo modeValue = type.GetField("ModeValue", BindingFlags.NonPublic | BindingFlags.Instance);
                modeValue.SetValue(rijndaelManaged, CipherMode.CBC);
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
                            cryptoStream.Close();
                        }
                        encryptedBytes = memoryStream.ToArray();
                    }
                }
            }

            return encryptedBytes;
        }

        private static int GetSaltSize(byte[] pBytes)
        {
            using (var derivedBytes = new Rfc2898DeriveBytes(pBytes, pBytes, 1000))
            {
                var sb = new StringBuilder();
                var derivedBys = derivedBytes.GetBytes(2);
                for (int i = 0; i < derivedBys.Length; i++)
                {
                    sb.Append(Convert.ToInt32(derivedBys[i]).ToString());
                }
                var salt_size = CalcSaltSize(sb);
                sb.Clear();

                return salt_size;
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

        private static byte[] AES_Decrypt(byte[] bytesToBeDecrypted, byte[] pBytes)
        {
            byte[] decryptedBytes = null;
            using (var memoryStream = new MemoryStream())
            {
                using (var rijndaelManaged = new RijndaelManaged())
                {
                    if (InitializeSymmetricAlgorithm(rijndaelManaged, pBytes))
                    {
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
