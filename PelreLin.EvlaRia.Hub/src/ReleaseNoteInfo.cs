/*
 * Holds one release-note record and derives the file name that a downloaded copy is saved under.
 */
using System;

namespace PelreLin.EvlaRia.Hub
{
    public class ReleaseNoteInfo
    {
        public string ProductName { get; set; }

        public string Version { get; set; }

        public int LanguageId { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public string ReleaseNoteFileName
        {
            get
            {
                // Example: ProductName "Foo", Version "V1.2.3", FileName "notes.pdf" and the
                // simplified Chinese id give "VENDOR-OSW_Foo-V1.2.3_RN_SC.pdf". The extension
                // keeps its dot and is taken from the last '.' in FileName.
                var fileExt = FileName.Substring(FileName.LastIndexOf(".", StringComparison.OrdinalIgnoreCase));
                var cultureTag = string.Empty;
                switch (LanguageId)
                {
                    case ReleaseNotesConsts.ZH_HANS_ID: //Chinese (PRC)
                        cultureTag = "SC";
                        break;
                    case ReleaseNotesConsts.ZH_HANT_ID: //Chinese (Taiwan)
                        cultureTag = "TC";
                        break;
                    // Every other language id, including the English one, maps to EN.
                    default:
                        cultureTag = "EN";
                        break;
                }

                return $"VENDOR-OSW_{ProductName}-{Version}_RN_{cultureTag}{fileExt}";
            }
        }
    }
}
