/*
 * One user's float rating of a parameter for an app and app version, with comment text.
 */
namespace DranoVel.Web.Common
{
    public class UserRatingV2
    {
        public System.Guid ParameterId { get; set; }

        public System.Guid UserId { get; set; }

        public float Rating { get; set; }

        public short AppId { get; set; }


        public string AppVersion { get; set; }

        public string Comments { get; set; }
    }
}
