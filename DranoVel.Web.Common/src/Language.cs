/*
 * Pairs a numeric language id with its display label.
 */
namespace DranoVel.Web.Common
{
    public class Language
    {
        public int LanguageId { get; set; }
        public string Label { get; set; }
    }
}
