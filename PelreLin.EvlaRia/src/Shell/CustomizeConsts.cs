/*
 * Holds the four install category names as strings, along with enums for a status icon and the
 * chosen install type.
 */
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Shell
{
    public static class CustomizeConsts
    {
        public const string CategoryTypicalName = "Typical";
        public const string CategoryCompactName = "Compact";
        public const string CategoryFullName = "Full";
        public const string CategoryCustomzieName = "Customize";
    }
    public enum StatusIcon
    {
        Init,
        OK,
        Error,
        Warning,
        Skip,
    }
    /// <summary>
    /// Each member's name matches one category string above, so ToString() returns that string.
    /// </summary>
    public enum CustomizeType
    {
        Typical,
        Compact,
        Full,
        Customize
    }
}
