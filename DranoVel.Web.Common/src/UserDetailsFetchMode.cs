/*
 * Selects how users are fetched: by role names or by query descriptor details.
 */
namespace DranoVel.Web.Common
{
    public enum UserDetailsFetchMode
    {
        GETUSER_BY_ROLE_NAMES = 0,
        GETUSER_BY_QUERY_DESCRIPTOR_DETAILS = 1
    }
}
