/*
 * Keeps an in-memory list of release-note records fetched from a web service and answers lookups
 * against it. LoadReleaseNotesInfoAsync empties and refills the list, letting only one refresh run
 * at a time. Until a refresh has filled it, GetReleaseNotesFilePath and DownloadReleaseNotes find
 * nothing. Lookups match the product name and a "V"-prefixed version, and path lookups also match
 * a language id derived from a culture name. Downloads run in the background and save each file
 * under its ReleaseNoteInfo.ReleaseNoteFileName.
 */
using DranoVel.Web.Common;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Utility;
using PelreLin.DranoVel.Web;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace PelreLin.EvlaRia.Hub
{
    public class ReleaseNotesProvider
    {
        /// <summary>
        /// Filled only by LoadReleaseNoteInfosAsync and cleared at the start of each refresh.
        /// </summary>
        private readonly IList<ReleaseNoteInfo> releaseNoteInfos;

        /// <summary>
        /// Gets the flag of data of release notes is updating.
        /// </summary>
        private bool isInfoUpdating;

        /// <summary>
        /// Used in the finally block of LoadReleaseNotesInfoAsync to clear the flag under the same
        /// lock that guards the check.
        /// </summary>
        private bool IsInfoUpdating
        {
            get
            {
                lock (updateLockObj)
                {
                    return isInfoUpdating;
                }
            }
            set
            {
                lock (updateLockObj)
                {
                    isInfoUpdating = value;
                }
            }
        }

        /// <summary>
        /// Lock object to ensure data of release notes is updating one time.
        /// </summary>
        private readonly object updateLockObj = new object();

        /// <summary>
        /// Initializes a new instance of the ReleaseNotesProvider class.
        /// </summary>
        public ReleaseNotesProvider()
        {
            releaseNoteInfos = new List<ReleaseNoteInfo>();
        }

        /// <summary>
        /// Async load data of release notes information.
        /// </summary>
        public async Task LoadReleaseNotesInfoAsync()
        {
            // A call made while a refresh is running returns at once without waiting for it; the
            // check and the set share one lock, so only one caller passes.
            lock (updateLockObj)
            {
                if (isInfoUpdating)
                {
                    return;
                }

                isInfoUpdating = true;
            }

            try
            {
                // The list is cleared before fetching, so a failed fetch leaves it empty rather
                // than holding the previous records.
                releaseNoteInfos.Clear();

                await LoadReleaseNoteInfosAsync();
            }
            finally
            {
                // Reset in finally so that the next call can refresh even if loading faulted.
                IsInfoUpdating = false;
            }
        }

        public string GetReleaseNotesFilePath(string productName, string cultureName, string version)
        {
            if (string.IsNullOrWhiteSpace(productName) || string.IsNullOrWhiteSpace(cultureName) || string.IsNullOrWhiteSpace(version))
            {
                return string.Empty;
            }

            var languageId = GetLanguageIdByCultureName(cultureName);
            // Example: version "2.1.0" with culture "zh-Hans" matches a record whose Version is
            // "V2.1.0" and whose id is the simplified Chinese one. A blank argument returns an
            // empty string, and no match returns null.
            var productVersion = $"V{version}";

            return releaseNoteInfos.FirstOrDefault(info => info.ProductName == productName &&
                info.LanguageId == languageId &&
                info.Version == productVersion)?.FilePath;
        }

        public void DownloadReleaseNotes(string productName, Version version, string targetFolder)
        {
            var downloadedFileNameList = new List<string>();

            // Matches every language of the given product version, and records sharing a FileName
            // are fetched only once.
            foreach (var releaseNotes in FilterReleaseNotesFilePath(productName, new DisplayVersion(version).ToString()))
            {
                if (!downloadedFileNameList.Contains(releaseNotes.FileName))
                {
                    downloadedFileNameList.Add(releaseNotes.FileName);

                    // The target folder is created only when at least one record matches.
                    var targetDir = new DirectoryInfo(targetFolder);
                    if (!targetDir.Exists)
                    {
                        targetDir.Create();
                    }

                    // Each download runs on its own background task, so this method returns before
                    // any file is written and download errors do not reach the caller.
                    Task.Run(async () => await FetchReleaseNotesFileAsync(releaseNotes, targetDir.FullName).ConfigureAwait(false));
                }
            }
        }

        public void OpenReleaseNotesFile(string releaseNotesFilePath)
        {
            System.Diagnostics.Process.Start(releaseNotesFilePath);
        }

        /// <summary>
        /// Filter Release Notes File Path
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <param name="version">The product version.</param>
        /// <returns>Release Notes File Path</returns>
        private IList<ReleaseNoteInfo> FilterReleaseNotesFilePath(string productName, string version)
        {
            var productVersion = $"V{version}";

            return releaseNoteInfos.Where(info => info.ProductName == productName &&
                info.Version == productVersion).ToList();
        }

        private static async Task FetchReleaseNotesFileAsync(ReleaseNoteInfo releaseNotes, string targetDir)
        {
            var http = new HttpClient();
            try
            {
                // The saved file takes the derived ReleaseNoteFileName, not the server's FileName.
                var fileName = releaseNotes.ReleaseNoteFileName;
                var fileFullName = Path.Combine(targetDir, fileName);
                using (var responseMessage = await http.GetAsync(new Uri(releaseNotes.FilePath)).ConfigureAwait(false))
                {
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        var stream = await responseMessage.Content.ReadAsStreamAsync();
                        // The existence check runs only after the response arrives. If the file is
                        // already there it is left untouched and the downloaded content is
                        // discarded.
                        if (File.Exists(fileFullName))
                        {
                            return;
                        }

                        using (var writer = File.OpenWrite(fileFullName))
                        {
                            stream.CopyTo(writer);
                            stream.Flush();
                        }
                    }
                }
            }
            finally
            {
                http.Dispose();
            }
        }

        /// <summary>
        /// Get release note list from web service.
        /// </summary>
        private async Task LoadReleaseNoteInfosAsync()
        {
            try
            {
                var releaseNotes = await new UserService().GetReleaseNotes();
                // Logs True or False for whether any records came back.
                LogService.Debug("ReleaseNotesProvider.LoadReleaseNoteInfosAsync", $"{releaseNotes.Count != 0}");

                foreach (var releaseNote in releaseNotes)
                {
                    releaseNoteInfos.Add(new ReleaseNoteInfo
                    {
                        ProductName = releaseNote.ProductName,
                        Version = releaseNote.Version,
                        LanguageId = releaseNote.LanguageId,
                        FileName = releaseNote.FileName,
                        FilePath = releaseNote.FilePath
                    });
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so records added before the failure stay in the
                // list.
                LogService.Error("ReleaseNotesProvider.LoadReleaseNoteInfosAsync", "Exception:  " + e.Message);
            }
        }


        private int GetLanguageIdByCultureName(string cultureName)
        {
            // Only the exact names zh-Hans and zh-Hant, in any letter case, select the Chinese
            // ids. Anything else, such as zh-CN, falls back to English.
            switch (cultureName.ToUpperInvariant())
            {
                case "ZH-HANS":
                    return ReleaseNotesConsts.ZH_HANS_ID;
                case "ZH-HANT":
                    return ReleaseNotesConsts.ZH_HANT_ID;
                default:
                    return ReleaseNotesConsts.EN_ID;
            }
        }
    }
}
