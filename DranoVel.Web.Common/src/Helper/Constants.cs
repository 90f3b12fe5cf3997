/*
 * Declares numeric codes for application events and error reports; AppEvent gives each event one
 * or more extra names, and ErrorNumber groups failures by thousands.
 */
namespace DranoVel.Web.Common.Helper
{
    using System.Runtime.Serialization;
    using System.Security.Cryptography;

    /// <summary>
    /// Common app events
    /// </summary>
    public enum AppEvent
    {
        SoftwareDownLoad = 1,
        SoftwareInstall = 2,
        /// <summary>
        /// Launch holds zero, so an AppEvent left at its default value reads as a launch.
        /// </summary>
        SoftwareLaunch = 0,
        /// <summary>
        /// No member has the value 3, so a cast from 3 yields an unnamed event.
        /// </summary>
        SoftwareDetect = 4,
        PatchDownload = 5,
        PatchInstall = 6,
        /// <summary>
        /// Other names the callers use for the events above; each shares its event's number.
        /// </summary>
        Launch = SoftwareLaunch,
        /// <summary>
        /// Parsing any alias gives the same value, but ToString on a shared value may return any of
        /// its names.
        /// </summary>
        OPEN = SoftwareLaunch,
        DOWNLOAD = SoftwareDownLoad,
        INSTALL = SoftwareInstall,
        LegacyProductsDetect = SoftwareDetect,
        DOWNLOAD_PATCH = PatchDownload,
        INSTALL_PATCH = PatchInstall
    }

    public enum ErrorNumber
    {
        //// Generic Errors
        [EnumMember]
        GenericError = 1000,

        [EnumMember]
        ReadSeriesFailed = 1010,

        [EnumMember]
        ReadProductFailed = 1020,

        [EnumMember]
        SchemaUpdated = 1030,

        [EnumMember]
        UpdateFailed = 2000,

        [EnumMember]
        UserNoRights = 2001,
        [EnumMember]
        FileAlreadyExists = 2002,
        [EnumMember]
        StorageLimitExceeded = 2003
    }
}
