namespace PelreLin.EvlaRia.Storage
{
    /// <summary>
    /// State of a Download row. The numbers agree with PelreLin.EvlaRia.Hub.Interface.DownloadState,
    /// which the Hub writes to the same rows (Completed = 1, Downloading = 2, Canceled = 3, Error = 4).
    /// </summary>
    public enum DownloadState
    {
        Installed = 1,
        Downloading = 2,
        Installing = 5,
        Installing_Localy = 6,
    }
}
