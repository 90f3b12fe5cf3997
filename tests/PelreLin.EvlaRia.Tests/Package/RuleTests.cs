using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PelreLin.EvlaRia.Package.Model;
using Xunit;

namespace PelreLin.EvlaRia.Tests.Package
{
    public class RuleTests
    {
        /// <summary>
        /// A reference version is a prefix ("1.2" matches 1.2.x.y), "*" matches any field and unset
        /// fields count as 0.
        /// </summary>
        [Theory]
        [InlineData("1.2.3.4", "1.2", true)]
        [InlineData("1.2.3.4", "1.2.*.4", true)]
        [InlineData("1.2.3.4", "1.3", false)]
        [InlineData("1.2", "1.2.0.0", true)]
        public void Version_compatibility(string version, string target, bool compatible)
        {
            Assert.Equal(compatible, new Version(version).IsCompatibleWith(target));
        }

        [Theory]
        [InlineData("1.2.3.4", "1.2.3")]
        [InlineData("1.2", "1.2.0")]
        public void Product_version_keeps_three_fields(string version, string expected)
        {
            Assert.Equal(new Version(expected), new Version(version).ProductVersion());
        }

        /// <summary>
        /// The id is the lowercase hex MD5 of the GUID bytes, lowercased platform and arch, and the
        /// version coerced to four fields.
        /// </summary>
        [Fact]
        public void Package_id_ignores_case_and_missing_version_fields()
        {
            var id = new Guid("9d2e4f6a-1b3c-4d5e-8f7a-0c1b2d3e4f50");
            var bytes = id.ToByteArray().Concat(Encoding.ASCII.GetBytes("windowsx641.2.0.0")).ToArray();
            string expected;
            using (var md5 = MD5.Create())
            {
                expected = string.Concat(md5.ComputeHash(bytes).Select(b => b.ToString("x2")));
            }

            Assert.Equal(expected, PackageIdGenerator.Generate(id, "WINDOWS", "X64", new Version("1.2")));
        }
    }
}
