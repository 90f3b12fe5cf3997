using System;

namespace PelreLin.EvlaRia.Utility
{
    /// <summary>
    /// The version as users see it: Major.Minor.Build, as Package.Model's GetDisplayVersion shows
    /// a manifest version; a missing build number shows as 0 and a null version as empty text.
    /// </summary>
    public class DisplayVersion
    {
        private readonly Version version;

        public DisplayVersion(Version version)
        {
            this.version = version;
        }

        public override string ToString()
        {
            return version == null ? string.Empty : $"{version.Major}.{version.Minor}.{Math.Max(version.Build, 0)}";
        }
    }
}
