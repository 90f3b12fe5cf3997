/*
 * OperationResult specialised for User items, adding no members.
 */
namespace DranoVel.Web.Common
{
        public class UserResult : OperationResult<User>
        {

        }
}
