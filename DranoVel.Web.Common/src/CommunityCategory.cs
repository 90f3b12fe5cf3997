/*
 * Category entry with an id, a name, a nullable PId and a count.
 */
namespace DranoVel.Web.Common
{
    public class CommunityCategory
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int? PId { get; set; }
        public int Count { get; set; }
    }
}
