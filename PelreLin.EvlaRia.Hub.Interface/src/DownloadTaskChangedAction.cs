/*
 * Tells whether download tasks were added to or removed from a task collection.
 */
namespace PelreLin.EvlaRia.Hub.Interface
{
    public enum DownloadTaskChangedAction
    {
        Added = 0,
        Removed = 1,
    }
}
