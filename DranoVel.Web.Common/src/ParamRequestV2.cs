/*
 * Identifies a parameter by Guid together with a short app id, app version and language.
 */
namespace DranoVel.Web.Common
{
    public class ParamRequestV2
    {
        public short AppId { get; set; }

        public System.Guid ParamId { get; set; }


        public string AppVersion { get; set; }

        public string Language { get; set; }
    }
}
