using System;
using System.Security.Cryptography;

namespace PelreLin.EvlaRia.Utility
{
    /// <summary>
    /// Names of the checksum algorithms the installer server uses for its file hashes.
    /// </summary>
    public static class ChecksumAlgorithmNames
    {
        public const string Md5Algorithm = "MD5";
    }

    public static class ChecksumAlgorithmFactory
    {
        /// <summary>
        /// Creates the hash algorithm for a name the server sends (e.g. "MD5", "Md5", "SHA256",
        /// "SHA-256"; any case). The caller disposes it.
        /// </summary>
        /// <exception cref="NotSupportedException">The name is empty or unknown.</exception>
        public static HashAlgorithm CreateHashAlgorithm(string algorithmName)
        {
            switch (algorithmName?.Replace("-", string.Empty).ToUpperInvariant())
            {
                case "MD5":
                    return MD5.Create();
                case "SHA1":
                    return SHA1.Create();
                case "SHA256":
                    return SHA256.Create();
                case "SHA384":
                    return SHA384.Create();
                case "SHA512":
                    return SHA512.Create();
                default:
                    throw new NotSupportedException($"Checksum algorithm '{algorithmName}' is not supported.");
            }
        }
    }
}
