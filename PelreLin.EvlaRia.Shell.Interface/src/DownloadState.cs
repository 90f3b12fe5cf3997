/*
 * Download states; Remove comes first, so it is the default value 0.
 */
namespace PelreLin.EvlaRia.Shell.Interface
{
    /// <summary>
    /// 下载状态
    /// </summary>
    public enum DownloadState
    {
        Remove,
        Completed,
        Downloading,
        Canceled,
        Error
    }
}
