/*
 * Holds shared strings: the application title, link names, folder and process names, error codes,
 * property names, a vendor name and FAQ file-name formats.
 */
namespace PelreLin.EvlaRia.Hub.Interface
{
    /// <summary>
    /// The fields are static readonly, not const, so referencing assemblies read the values at run
    /// time instead of compiling copies of them in.
    /// </summary>
    public static class HubConsts
    {
        /// <summary>
        /// The title text includes a version number.
        /// </summary>
        public static readonly string EvlaRiaTitle = "EvlaRia 2.7";
        public static readonly string HubInstalledLink = "InstalledLink";
        public static readonly string HubApplicationLink = "ApplicationLink";
        public static readonly string HubUpdateLink = "UpdateLink";

        public static readonly string InstallShellDataDir = "Data";
        public static readonly string InstallShellRedistDir = "Redist";
        /// <summary>
        /// This process name keeps its .exe extension, while the two process names after it have
        /// none.
        /// </summary>
        public static readonly string JalteRioShellProcessName = "Setup.exe";
        public static readonly string JalteRioProcessName = "EvlaRia";
        public static readonly string MsiProcessName = "msiexec";
        /// <summary>
        /// Error codes are lowercase words joined by underscores, so they match only when the case
        /// is the same.
        /// </summary>
        public static readonly string AuthCanceledErrorCode = "authentication_canceled";
        public static readonly string AccessDeniedErrorCode = "access_denied";

        public static readonly string UserManualFolder = "Manual";
        public static readonly string UserManualName = "index.html";
        public static readonly string ReleaseNotesFolder = "ReleaseNotes";
        public static readonly string BalloonTipUpgradeTag = "BalloonTipUpgrade";

        /// <summary>
        /// Property names are in camel case, unlike the other constants.
        /// </summary>
        public static readonly string HashPropertyName = "hash";
        public static readonly string PackageIdPropertyName = "packageId";
        public static readonly string DataPropertyName = "data";
        public static readonly string VendorName = "ZalvaLin";
        public static readonly string DranoVel = "DranoVel";
        public static readonly string DocumentFolder = "Document";
        public static readonly string FAQFolder = "FAQ";
        /// <summary>
        /// Format strings with one placeholder filled by string.Format, for example "fr" gives
        /// "PELRELIN-OSW_EvlaRia_FAQ_fr.pdf".
        /// </summary>
        public static readonly string FAQFileName = "PELRELIN-OSW_EvlaRia_FAQ_{0}.pdf";
        /// <summary>
        /// Uses the same single placeholder as FAQFileName but ends in .html, so "fr" gives
        /// "PELRELIN-OSW_EvlaRia_FAQ_fr.html".
        /// </summary>
        public static readonly string WebFAQFileName = "PELRELIN-OSW_EvlaRia_FAQ_{0}.html";
    }
}
