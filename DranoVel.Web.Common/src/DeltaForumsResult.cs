/*
 * An internal class with no members, reachable only inside this assembly.
 */
namespace DranoVel.Web.Common
{
    class DeltaForumsResult
    {
    }
}
