/*
 * Checks that ChecksumAlgorithmFactory maps algorithm names, in any case and with or without a
 * hyphen, to algorithms whose digest of the ASCII bytes "abc" matches a known value, and that null
 * or unknown names throw NotSupportedException.
 */
using System;
using System.Linq;
using System.Text;
using PelreLin.EvlaRia.Utility;
using Xunit;

namespace PelreLin.EvlaRia.Tests.Utility
{
    public class ChecksumAlgorithmTests
    {
        private const string Md5Abc = "900150983cd24fb0d6963f7d28e17f72";
        private const string Sha1Abc = "a9993e364706816aba3e25717850c26c9cd0d89d";
        private const string Sha256Abc = "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad";

        /// <summary>
        /// The names the server sends (file properties' HashArgorithm), the constant the Hub uses
        /// and the FAQ path's HashAlgorithmType.Md5.ToString() ("Md5", as "md5" here) all reach the right algorithm.
        /// </summary>
        [Theory]
        [InlineData(ChecksumAlgorithmNames.Md5Algorithm, Md5Abc)]
        [InlineData("md5", Md5Abc)]
        [InlineData("SHA1", Sha1Abc)]
        [InlineData("SHA256", Sha256Abc)]
        [InlineData("sha-256", Sha256Abc)]
        public void NameGivesAlgorithmThatHashesKnownBytes(string name, string expectedHex)
        {
            // The algorithm is disposable, so each row disposes it after hashing.
            using (var algorithm = ChecksumAlgorithmFactory.CreateHashAlgorithm(name))
            {
                var hash = algorithm.ComputeHash(Encoding.ASCII.GetBytes("abc"));
                Assert.Equal(expectedHex, string.Concat(hash.Select(b => b.ToString("x2"))));
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("CRC32")]
        public void UnknownNameIsRejected(string name)
        {
            // Null and an unsupported name such as "CRC32" both throw instead of returning null.
            Assert.Throws<NotSupportedException>(() => ChecksumAlgorithmFactory.CreateHashAlgorithm(name));
        }
    }
}
