/*
 * Holds an email address with a user id and user name, all as strings.
 */
namespace DranoVel.Web.Common
{
    public class EmailUserId
    {
        public string Email { get; set; }

        public string UserId { get; set; }

        public string UserName { get; set; }
    }
}
