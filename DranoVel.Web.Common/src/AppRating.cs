/*
 * Carries only the app identifier for a rating request.
 */
namespace DranoVel.Web.Common
{
    public class AppRating
    {
        public short AppId { get; set; }
    }
}
