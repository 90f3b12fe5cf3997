/*
 * Pairs one CommunityModel with a HasUserLiked flag for display.
 */
namespace DranoVel.Web.Common
{
    public class CommunityViewModel
    {
        public CommunityModel Community { get; set; }

        public bool HasUserLiked { get; set; }
    }
}
