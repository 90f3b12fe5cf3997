/*
 * Shared constants and enums: numeric language IDs for release notes, plus state values for server
 * region, update frequency, application status and update status.
 */
namespace PelreLin.EvlaRia.Hub
{
    using System;

    #region Class Type

    public static class ReleaseNotesConsts
    {
        public const int ZH_HANS_ID = 2052;
        public const int ZH_HANT_ID = 1028;
        public const int EN_ID = 1033;
    }

    #endregion

    #region Enum Type

    public enum ServerRegionType
    {
        /// <summary>
        /// As the first member, Auto is the default (zero) value.
        /// </summary>
        Auto,
        China,
        Singapore,
    }

    public enum UpdateFrequencyType
    {
        PerHour,
        Daily,
        Weekly,
        Monthly,
    }

    public enum ApplicationStatus
    {
        Idle,
        Downloading,
        Installing,
    }

    public enum UpdateStatus
    {
        Idle,
        Downloading,
        Updating
    }

    #endregion
}
