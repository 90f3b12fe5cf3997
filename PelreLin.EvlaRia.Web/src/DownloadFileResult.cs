using System.IO;

namespace PelreLin.EvlaRia.Web
{
    /// <summary>
    /// Outcome of a file download: the file on success, a message on failure.
    /// </summary>
    public class DownloadFileResult
    {
        public DownloadFileResult(FileInfo downloadFile)
        {
            Success = true;
            DownloadFile = downloadFile;
        }

        public DownloadFileResult(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        public bool Success { get; }
        public string Message { get; }
        public FileInfo DownloadFile { get; }
    }
}
