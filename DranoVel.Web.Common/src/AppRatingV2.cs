/*
 * Identifies an application build by a short app id, version text and language.
 */
namespace DranoVel.Web.Common
{
    public class AppRatingV2
    {
        public short AppId { get; set; }

        public string AppVersion { get; set; }

        public string Language { get; set; }
    }
}
