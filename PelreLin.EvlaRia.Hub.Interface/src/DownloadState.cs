/*
 * Names download states with fixed integer values, so stored numbers keep their meaning.
 */
namespace PelreLin.EvlaRia.Hub.Interface
{
    public enum DownloadState
    {
        Remove = 0,
        Completed = 1,
        Downloading = 2,
        Canceled = 3,
        Error = 4,
    }
}
