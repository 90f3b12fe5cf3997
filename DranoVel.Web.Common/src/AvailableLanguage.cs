/*
 * Lists the selectable languages with their numeric codes and display names; English and USEnglish
 * both display as English.
 */
namespace DranoVel.Web.Common
{
    using System.ComponentModel;

    public enum AvailableLanguage
    {
        [Description("English")]
        English = 2057,
        [Description("English")]
        USEnglish = 1033,
        [Description("簡體中文")]
        SC = 2052,
        [Description("繁體中文")]
        TC = 1028
    }
}
