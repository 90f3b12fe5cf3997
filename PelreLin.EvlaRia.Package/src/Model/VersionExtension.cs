/*
 * Version helpers for package matching. `IsCompatibleWith` compares a `Version` or a file version
 * against a dotted pattern field by field, with "*" as a wildcard and missing trailing fields
 * ignored. `Coerce` and `ProductVersion` turn unset (-1) fields into 0, so that versions of
 * different lengths compare and hash alike.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace PelreLin.EvlaRia.Package.Model
{
    public static class VersionExtension
    {
        /// <summary>
        /// Number of version fields shown to users, used by `PackageExtension.GetDisplayVersion`.
        /// </summary>
        public static readonly int VERSION_FIELDCOUNT = 3;

        public static bool IsCompatibleWith(this Version version, string target)
        {
            if (version == null || string.IsNullOrWhiteSpace(target))
            {
                return false;
            }

            List<int> vers = new List<int> { version.Major, version.Minor, version.Build, version.Revision };
            List<string> targetVers = target.Split('.').ToList();

            return IsVersionCompatible(vers, targetVers);
        }

        /// <summary>
        /// Uses the same rules as the `Version` overload, but reads the four file-version parts of
        /// a `FileVersionInfo`.
        /// </summary>
        public static bool IsCompatibleWith(this FileVersionInfo version, string target)
        {
            if (version == null || string.IsNullOrWhiteSpace(target))
            {
                return false;
            }

            List<int> vers = new List<int> { version.FileMajorPart, version.FileMinorPart, version.FileBuildPart, version.FilePrivatePart };
            List<string> targetVers = target.Split('.').ToList();

            return IsVersionCompatible(vers, targetVers);
        }

        public static bool IsEqualProductVersion(this Version productVersion, Version version)
        {
            if (productVersion == null || version == null)
            {
                return false;
            }

            return
                productVersion.Major == version.Major
                && productVersion.Minor == version.Minor
                && productVersion.Build == version.Build;
        }

        public static Version ProductVersion(this Version version)
        {
            if (version == null)
            {
                throw new ArgumentNullException(nameof(version));
            }

            // An unset build (-1) counts as 0, as in Coerce, e.g. 1.2 gives 1.2.0.
            return new Version(version.Major, version.Minor, version.Build >= 0 ? version.Build : 0);
        }

        /// <summary>
        /// Always returns a four-field version. For example, 1.2 (build and revision -1) becomes
        /// 1.2.0.0.
        /// </summary>
        public static Version Coerce(this Version version)
        {
            if (version == null)
            {
                throw new ArgumentNullException(nameof(version));
            }

            int major = version.Major >= 0 ? version.Major : 0;
            int minor = version.Minor >= 0 ? version.Minor : 0;
            int build = version.Build >= 0 ? version.Build : 0;
            int revision = version.Revision >= 0 ? version.Revision : 0;

            return new Version(major, minor, build, revision);
        }

        /// <summary>
        /// Compares up to four fields. Extra target fields beyond four are never read, and a
        /// shorter target stops the check early with true.
        /// </summary>
        private static bool IsVersionCompatible(List<int> vers, List<string> targetVers)
        {
            if (vers == null || targetVers == null)
            {
                return false;
            }

            for (int i = 0; i < vers.Count; i++)
            {
                if (i >= targetVers.Count)
                {
                    return true;
                }

                if (targetVers[i] == "*")
                {
                    continue;
                }

                int value = vers[i] <= 0 ? 0 : vers[i];
                // A non-numeric field other than "*" makes `int.Parse` throw a `FormatException`
                // instead of returning false.
                int target = int.Parse(targetVers[i], NumberFormatInfo.CurrentInfo);
                if (value != target)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
