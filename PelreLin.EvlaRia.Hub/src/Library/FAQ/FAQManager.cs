/*
 * Keeps a local copy of the FAQ content in step with the web service, and opens or queries it.
 * SynchronizeAsync fetches remote properties for the zipped FAQ and the menu JSON, and downloads
 * either one when it is missing locally or its hash differs. A newly downloaded zip clears the
 * folder and is extracted; an unchanged zip is used to repair the extracted files instead.
 * OpenAsync picks a web or PDF opener from what the folder holds, and GetFAQMenus reads one
 * language's menu from the JSON. The only shared state is the fixed folder path and a flag that
 * turns away overlapping synchronizations.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Threading.Tasks;

using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Web;
using PelreLin.EvlaRia.Web.Model;

using Newtonsoft.Json.Linq;

namespace PelreLin.EvlaRia.Hub.Library.FAQ
{
    internal class FAQManager : IFAQManager
    {
        private readonly ServiceProvider serviceProvider;

        private const string MainWebFileExtension = ".html";
        private const string MainPDFFileExtension = ".pdf";

        private const string FaqFileName = "FAQ.zip";
        private const string FaqMenuFileName = "Menus.json";

        /// <summary>
        /// Per-user folder under local application data; every read, download and extraction in
        /// this class is rooted here.
        /// </summary>
        private readonly string FAQFolder = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
            HubConsts.VendorName,
            HubConsts.DranoVel,
            HubConsts.JalteRioProcessName,
            HubConsts.DocumentFolder,
            HubConsts.FAQFolder);

        public FAQManager(ServiceProvider sp)
        {
            this.serviceProvider = sp;
        }

        /// <summary>
        /// Web wins whenever any top-level .html file exists. A missing folder, or one holding only
        /// PDFs or nothing, falls back to PDF, and the PDF opener then opens nothing if its file is
        /// absent.
        /// </summary>
        private FAQType GetFAQType()
        {
            if (Directory.Exists(FAQFolder))
            {
                DirectoryInfo faqDirectory = new DirectoryInfo(FAQFolder);
                if (faqDirectory.GetFiles().Any(f => f.Extension.Equals(MainWebFileExtension, StringComparison.OrdinalIgnoreCase)))
                {
                    return FAQType.Web;
                }
            }

            return FAQType.PDF;
        }

        /// <summary>
        /// Only the folder's top level is examined, so files extracted into subfolders do not
        /// count.
        /// </summary>
        public bool HasFAQ()
        {
            if (!Directory.Exists(FAQFolder))
            {
                return false;
            }

            DirectoryInfo faqDirectory = new DirectoryInfo(FAQFolder);
            return faqDirectory.GetFiles().Any(f => f.Extension.Equals(MainWebFileExtension, StringComparison.OrdinalIgnoreCase)
                                            || f.Extension.Equals(MainPDFFileExtension, StringComparison.OrdinalIgnoreCase));
        }

        private BaseFAQOpener GetOpener()
        {
            FAQType faqType = GetFAQType();
            switch (faqType)
            {
                case FAQType.Web:
                    return new WebOpener(FAQFolder);
                case FAQType.PDF:
                default:
                    return new PDFOpener(FAQFolder);
            }
        }

        /// <summary>
        /// Errors from choosing or launching the opener are logged and swallowed, so callers never
        /// see an exception.
        /// </summary>
        public async Task OpenAsync()
        {
            try
            {
                await GetOpener().OpenAsync();
            }
            catch (Exception e)
            {
                LogService.Error("OpenAsync", e.ToString(), e);
            }
        }

        public event EventHandler SynchronizeCompleted;

        /// <summary>
        /// Set for the whole of SynchronizeAsync and reset in finally, so a call made while one is
        /// running returns at once without waiting for it.
        /// </summary>
        private bool IsSynchronizing = false;

        public async Task SynchronizeAsync()
        {
            if (IsSynchronizing)
            {
                return;
            }

            try
            {
                IsSynchronizing = true;
                // The folder must exist before the downloads write into it.
                CreateFolder(FAQFolder);

                var webService = serviceProvider.GetService<WebService>();
                var hubSettings = serviceProvider.GetService<IHubSettings>();

                var region = hubSettings.GetServerRegion().ToString(CultureInfo.InvariantCulture);

                // The zip step must run first: its ClearOldFiles deletes every file except
                // FAQ.zip, including Menus.json, so the menu step then finds no local menu and
                // downloads it again.
                await SynchronizeFAQFileAsync(webService, region);

                await SynchronizeMenuFileAsync(webService, region);

                // Raised whenever both steps finish without throwing; a null properties answer or
                // a failed download inside a step still counts as completion.
                SynchronizeCompleted?.Invoke(this, EventArgs.Empty);

                LogService.InfoFormat("SynchronizeAsync", "Synchronize Completed");
            }
            catch (Exception e)
            {
                LogService.Error("SynchronizeAsync", e);
            }
            finally
            {
                IsSynchronizing = false;
            }
        }

        /// <summary>
        /// A null properties answer leaves local files untouched. When the zip is missing or its
        /// hash differs, a successful download clears the folder and extracts the new archive,
        /// while a failed download changes nothing further. When the zip matches, the extracted
        /// files are checked against it instead.
        /// </summary>
        private async Task SynchronizeFAQFileAsync(WebService webService, string region)
        {
            FilePropertiesDto faqProperties = await webService.GetFaqFileProperties(FaqFileName, new RequestOptions { Region = region });
            if (faqProperties is null)
            {
                LogService.DebugFormat("SynchronizeFAQFileAsync", "FaqProperties is null");
                return;
            }

            string localFile = Path.Combine(FAQFolder, FaqFileName);
            if (NeedSynchronize(localFile, faqProperties))
            {
                var uri = faqProperties.Uri;
                var result = await webService.DownloadFile(new Uri(uri), localFile);
                if (result.Success)
                {
                    // Clearing must come before extraction because ExtractToDirectory throws when
                    // a target file already exists.
                    ClearOldFiles();
                    UnzipFaqFile(result.DownloadFile);
                }
            }
            else
            {
                UpdateLocalFaqFiles();
            }
        }

        private async Task SynchronizeMenuFileAsync(WebService webService, string region)
        {
            FilePropertiesDto faqMenuProperties = await webService.GetFaqFileProperties(FaqMenuFileName, new RequestOptions { Region = region });
            if (faqMenuProperties is null)
            {
                LogService.DebugFormat("SynchronizeMenuFileAsync", "FaqProperties is null");
                return;
            }

            string localMenuFile = Path.Combine(FAQFolder, FaqMenuFileName);
            if (NeedSynchronize(localMenuFile, faqMenuProperties))
            {
                var menuUri = faqMenuProperties.Uri;
                var result = await webService.DownloadFile(new Uri(menuUri), localMenuFile);
                if (!result.Success)
                {
                    LogService.Debug("SynchronizeMenuFileAsync", result.Message);
                }
            }
        }

        /// <summary>
        /// The key is looked up in lower case, so "ENU" reads the "enu" property. A missing file, a
        /// missing key or unreadable JSON all yield null. A null language throws inside the try, is
        /// logged, and also yields null.
        /// </summary>
        public string GetFAQMenus(string language)
        {
            try
            {
                string localMenuFile = Path.Combine(FAQFolder, FaqMenuFileName);

                if (!File.Exists(localMenuFile))
                {
                    return null;
                }

                JObject jObject = JObject.Parse(File.ReadAllText(localMenuFile));

                return jObject[language.ToLower()]?.ToString();
            }
            catch (Exception e)
            {
                LogService.Error("GetFAQMenus", e);
            }

            return null;
        }

        /// <summary>
        /// Repairs the extracted tree from the local zip. Entries resolving outside the FAQ folder
        /// are skipped, directory entries are created and absent files are extracted. Files already
        /// present are overwritten only when their MD5 differs from the entry's.
        /// </summary>
        private void UpdateLocalFaqFiles()
        {
            string localFile = Path.Combine(FAQFolder, FaqFileName);

            if (!File.Exists(localFile))
            {
                return;
            }

            using (ZipArchive zipArchive = new ZipArchive(File.OpenRead(localFile)))
            {
                foreach (var entry in zipArchive.Entries)
                {
                    string filePath = GetEntryPath(entry.FullName);
                    if (filePath is null)
                    {
                        LogService.DebugFormat("UpdateLocalFaqFiles", "Skipped entry outside FAQ folder");
                        continue;
                    }

                    // Zip directory entries end with '/' and carry no data to extract.
                    if (entry.FullName.EndsWith("/", StringComparison.OrdinalIgnoreCase))
                    {
                        CreateFolder(filePath);
                        continue;
                    }

                    if (!File.Exists(filePath))
                    {
                        CreateFolder(Path.GetDirectoryName(filePath));
                        entry.ExtractToFile(filePath, true);
                        continue;
                    }

                    // One instance hashes both the entry and the file on disk, and both results
                    // are compared as Base64 text.
                    HashAlgorithm hash = ChecksumAlgorithmFactory.CreateHashAlgorithm(HashAlgorithmType.Md5.ToString());

                    byte[] entryHash;
                    using (var entryStream = entry.Open())
                    {
                        entryHash = hash.ComputeHash(entryStream);
                    }

                    string fileHash;
                    using (var fileStream = File.OpenRead(filePath))
                    {
                        fileHash = Convert.ToBase64String(hash.ComputeHash(fileStream));
                    }

                    if (!Convert.ToBase64String(entryHash).Equals(fileHash, StringComparison.OrdinalIgnoreCase))
                    {
                        entry.ExtractToFile(filePath, true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the absolute path for an entry, or null when it resolves outside the FAQ folder;
        /// for example, an entry named ../x.txt resolves into the parent folder and yields null.
        /// The trailing separator matters: without it, a sibling folder whose name starts with the
        /// FAQ folder's name would pass the prefix test.
        /// </summary>
        private string GetEntryPath(string entryName)
        {
            string baseFolder = Path.GetFullPath(FAQFolder);
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseFolder += Path.DirectorySeparatorChar;
            }

            string path = Path.GetFullPath(Path.Combine(baseFolder, entryName));
            return path.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase) ? path : null;
        }

        private void CreateFolder(string folder)
        {
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }

        /// <summary>
        /// Deletes every subfolder and every file except FAQ.zip, which holds the freshly
        /// downloaded archive. A failure is logged and stops the clearing partway; extraction still
        /// runs, may then throw on leftover files, and SynchronizeAsync logs that.
        /// </summary>
        private void ClearOldFiles()
        {
            try
            {
                var directories = Directory.GetDirectories(FAQFolder);
                foreach (string directory in directories)
                {
                    Directory.Delete(directory, true);
                }

                string[] files = Directory.GetFiles(FAQFolder);

                foreach (string file in files)
                {
                    FileInfo fileInfo = new FileInfo(file);
                    if (fileInfo.Name.Equals(FaqFileName, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    fileInfo.Delete();
                }
            }
            catch (Exception e)
            {
                LogService.Error("ClearOldFiles", e);
            }
        }

        private void UnzipFaqFile(FileInfo fileInfo)
        {
            // Extracts beside the zip, which is the FAQ folder itself.
            ZipFile.ExtractToDirectory(fileInfo.FullName, fileInfo.Directory.FullName);
        }

        /// <summary>
        /// A missing file always needs a download. Otherwise the local file is hashed with the
        /// algorithm the server names, and the Base64 result is compared with the server's Hash,
        /// ignoring case.
        /// </summary>
        private bool NeedSynchronize(string localFileName, FilePropertiesDto faqProperties)
        {
            if (!File.Exists(localFileName))
            {
                return true;
            }

            using (HashAlgorithm hashAlgorithm = ChecksumAlgorithmFactory.CreateHashAlgorithm(faqProperties.HashArgorithm))
            {
                using (FileStream fileStream = File.Open(localFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    string hashValue = Convert.ToBase64String(hashAlgorithm.ComputeHash(fileStream));
                    return !string.Equals(hashValue, faqProperties.Hash, StringComparison.OrdinalIgnoreCase);
                }
            }
        }
    }
}
