/*
 * Opens a localized FAQ document through the system explorer. OpenAsync puts the current culture's
 * three-letter Windows language code into the FAQFileName pattern, looks for that file in the FAQ
 * folder and launches it. If that file is missing, it retries with the ENU name and otherwise does
 * nothing. Subclasses only set FAQFileName in their constructors.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using PelreLin.EvlaRia.Utility;

namespace PelreLin.EvlaRia.Hub.Library.FAQ
{
    internal abstract class BaseFAQOpener
    {
        protected readonly string faqFolder;

        protected BaseFAQOpener(string faqFolder)
        {
            this.faqFolder = faqFolder;
        }

        protected virtual string FAQFileName { get; set; }

        public virtual async Task OpenAsync()
        {
            string threeLetterWindowsLanguageName = Thread.CurrentThread.CurrentCulture.ThreeLetterWindowsLanguageName;
            // Any {0} in FAQFileName receives the language code; for an en-US culture that code is
            // ENU.
            string fileName = string.Format(CultureInfo.CurrentCulture, FAQFileName, threeLetterWindowsLanguageName);
            string file = Path.Combine(faqFolder, fileName);

            if (File.Exists(file))
            {
                Process.Start(WindowsOperation.ExplorerPath, file);
            }
            else
            {
                OpenDefaultFAQFile();
            }

            // Everything above runs synchronously; this await only satisfies the async signature.
            await Task.CompletedTask;
        }

        private const string DefaultThreeLetterWindowsLanguageName = "ENU";

        private void OpenDefaultFAQFile()
        {
            string fileName = string.Format(CultureInfo.CurrentCulture, FAQFileName, DefaultThreeLetterWindowsLanguageName);
            string file = Path.Combine(faqFolder, fileName);
            if (File.Exists(file))
            {
                Process.Start(WindowsOperation.ExplorerPath, file);
            }
        }
    }
}
