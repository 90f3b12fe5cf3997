/*
 * Tests text extensions: ValidatePath's pass flag and the exception type that names each broken
 * path rule, ValidateProcessArgument's rejection of open quotes and control characters,
 * GetSizeDisplayText's choice of the largest whole unit, and DisplayVersion's three-field form.
 */
using System;
using System.Globalization;
using System.IO;
using PelreLin.EvlaRia.Utility;
using Xunit;

namespace PelreLin.EvlaRia.Tests.Utility
{
    public class TextRuleTests
    {
        /// <summary>
        /// Windows path rules hold on every platform; the tooltip picks its message by the type.
        /// </summary>
        [Theory]
        [InlineData(@"\\server\share\Downloads", null)]
        [InlineData("  ", typeof(ArgumentException))]
        [InlineData(@"\\server\share\a|b", typeof(ArgumentException))]
        [InlineData(@"Downloads\EvlaRia", typeof(NotSupportRelativePathException))]
        [InlineData(@"\Downloads", typeof(NotSupportedException))]
        [InlineData("C:Downloads", typeof(NotSupportedException))]
        [InlineData(@"C:\Downloads:stream", typeof(NotSupportedException))]
        [InlineData(@"\\server\share\CON\x", typeof(PathIncludeReservedNameException))]
        [InlineData(@"\\server\share\lpt1.txt", typeof(PathIncludeReservedNameException))]
        [InlineData(@"\\server\share\Console", null)]
        [InlineData(@"Q:\Downloads", typeof(PathWithInvalidDriveException))]
        public void ValidatePathNamesTheFault(string path, Type expected)
        {
            // Pass is true exactly when no exception is set; the exception's type tells which rule
            // the path broke.
            var result = path.ValidatePath();

            Assert.Equal(expected == null, result.Pass);
            Assert.Equal(expected, result.Exception?.GetType());
        }

        [Fact]
        public void ValidatePathRejectsTooLongFolderAndGivesDriveToTooltip()
        {
            // A share root plus one 240-character folder name gives PathTooLongException.
            Assert.IsType<PathTooLongException>((@"\\server\share\" + new string('a', 240)).ValidatePath().Exception);
            // For an invalid drive the inner exception's message carries the whole path, which the
            // tooltip shows.
            Assert.Equal(@"Q:\Downloads", @"Q:\Downloads".ValidatePath().Exception.InnerException.Message);
        }

        [Theory]
        [InlineData(" -Action=Install -DownloadPath=\"C:\\My Files\\\\\" -ServerUrl=http://127.0.0.1:8080/", true)]
        [InlineData(" -ReleaseNotes=\"C:\\notes.pdf -Action=UnInstall", false)]
        [InlineData(" -Culture=en\r\n-Action=UnInstall", false)]
        [InlineData(" -Culture=en\0", false)]
        public void ValidateProcessArgumentRejectsOpenQuotesAndControlCharacters(string arguments, bool expected)
        {
            Assert.Equal(expected, arguments.ValidateProcessArgument());
        }

        [Theory]
        [InlineData(0L, "0 B")]
        [InlineData(1023L, "1023 B")]
        [InlineData(1536L, "1.5 KB")]
        [InlineData(5L * 1024 * 1024 * 1024, "5 GB")]
        [InlineData(long.MaxValue, "8 EB")]
        public void SizeShowsInLargestWholeUnit(long size, string expected)
        {
            // Switches to the invariant culture so "1.5" uses a dot, and restores the old culture
            // in finally so other tests keep it.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // For example 1536 bytes is 1.5 × 1024, shown as "1.5 KB", and long.MaxValue, just
                // under 2^63 bytes, rounds to "8 EB".
                Assert.Equal(expected, size.GetSizeDisplayText());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Release notes are matched as "V" + this text, so it must have exactly three fields.
        /// </summary>
        [Theory]
        [InlineData("2.7.1.1234", "2.7.1")]
        [InlineData("2.7", "2.7.0")]
        [InlineData(null, "")]
        public void DisplayVersionHasThreeFields(string version, string expected)
        {
            // "2.7" gains a zero third field, "2.7.1.1234" loses its fourth, and a null version
            // gives the empty string.
            Assert.Equal(expected, new DisplayVersion(version == null ? null : new Version(version)).ToString());
        }
    }
}
