/*
 * Lists the actions a usage record reports; each is sent as its number.
 */
namespace PelreLin.EvlaRia.Web.Model
{
    public enum RecordAction
    {
        Download = 1,
        Install = 2,
        Update = 3,
    }
}
