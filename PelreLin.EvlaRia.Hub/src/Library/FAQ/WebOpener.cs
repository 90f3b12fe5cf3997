/*
 * Opener whose file-name pattern is HubConsts.WebFAQFileName, chosen when an .html exists.
 */
using PelreLin.EvlaRia.Hub.Interface;

namespace PelreLin.EvlaRia.Hub.Library.FAQ
{
    internal class WebOpener : BaseFAQOpener
    {
        public WebOpener(string faqFolder) : base(faqFolder)
        {
            FAQFileName = HubConsts.WebFAQFileName;
        }
    }
}
