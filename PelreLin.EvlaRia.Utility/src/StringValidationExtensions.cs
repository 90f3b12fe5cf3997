using System;
using System.IO;
using System.Linq;
using System.Security;

namespace PelreLin.EvlaRia.Utility
{
    /// <summary>
    /// Checks of user-entered paths and of command lines before they are used.
    /// </summary>
    public static class StringValidationExtensions
    {
        /// <summary>
        /// Longest directory path Windows accepts (MAX_PATH less room for a 8.3 file name).
        /// </summary>
        private const int MaxDirectoryPathLength = 248;

        private static readonly char[] InvalidPathChars =
            "\"<>|*?".Concat(Enumerable.Range(0, 32).Select(i => (char)i)).ToArray();

        private static readonly string[] ReservedNames =
            new[] { "CON", "PRN", "AUX", "NUL" }
            .Concat(Enumerable.Range(1, 9).SelectMany(i => new[] { "COM" + i, "LPT" + i }))
            .ToArray();

        /// <summary>
        /// Checks a fully qualified Windows folder path (C:\dir or \\server\share\dir) by the
        /// Windows rules, whatever the platform, and that its drive exists.
        /// </summary>
        public static ValidateResult ValidatePath(this string path)
        {
            return new ValidateResult(GetPathError(path));
        }

        private static Exception GetPathError(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(InvalidPathChars) >= 0)
            {
                return new ArgumentException($"Illegal characters in path '{path}'.", nameof(path));
            }

            bool hasDrive = path.Length >= 2 && path[1] == ':' && char.IsLetter(path[0]);
            bool isUnc = path.StartsWith(@"\\", StringComparison.Ordinal) || path.StartsWith("//", StringComparison.Ordinal);
            if (!hasDrive && !isUnc && path[0] != '\\' && path[0] != '/')
            {
                return new NotSupportRelativePathException(path);
            }

            // "\dir" and "C:dir" depend on the current drive or folder; a colon elsewhere is an
            // alternate data stream or no path at all.
            if ((!hasDrive && !isUnc) || (hasDrive && (path.Length == 2 || (path[2] != '\\' && path[2] != '/')))
                || path.IndexOf(':', hasDrive ? 2 : 0) >= 0)
            {
                return new NotSupportedException($"The given path's format is not supported: '{path}'.");
            }

            if (path.Length >= MaxDirectoryPathLength)
            {
                return new PathTooLongException();
            }

            var reserved = path.Split('\\', '/')
                .Select(part => part.Split('.')[0].TrimEnd())
                .FirstOrDefault(name => ReservedNames.Contains(name, StringComparer.OrdinalIgnoreCase));
            if (reserved != null)
            {
                return new PathIncludeReservedNameException(reserved, path);
            }

            if (hasDrive && !Directory.Exists(path.Substring(0, 3)))
            {
                return new PathWithInvalidDriveException(path);
            }

            try
            {
                Path.GetFullPath(path);
                return null;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is SecurityException
                || ex is NotSupportedException || ex is PathTooLongException)
            {
                return ex;
            }
        }

        /// <summary>
        /// True when the arguments can be handed to a process as they are: no control characters
        /// (a line break or NUL would cut or extend the command) and every quoted value closed,
        /// so a value cannot reach into the switches after it.
        /// </summary>
        public static bool ValidateProcessArgument(this string arguments)
        {
            return arguments != null
                && !arguments.Any(char.IsControl)
                && arguments.Count(c => c == '"') % 2 == 0;
        }
    }
}
