/*
 * Opener whose file-name pattern is HubConsts.FAQFileName, chosen when no .html exists.
 */
using PelreLin.EvlaRia.Hub.Interface;

namespace PelreLin.EvlaRia.Hub.Library.FAQ
{
    internal class PDFOpener : BaseFAQOpener
    {
        public PDFOpener(string faqFolder) : base(faqFolder)
        {
            FAQFileName = HubConsts.FAQFileName;
        }
    }
}
