using System.Xml.Linq;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    /// <summary>
    /// Contains information about the package release notes.
    /// </summary>
    public class PackageReleaseNotes : LocalizationXmlElement, IPackageReleaseNotes
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PackageReleaseNotes"/> class.
        /// </summary>
        /// <param name="strings">The string collection.</param>
        public PackageReleaseNotes(IPackageStrings strings) : base(strings)
        {

        }

        /// <summary>
        /// 获取/设置程序包发行说明的文件名
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// 获取程序包的发行说明文件的内容
        /// </summary>
        /// <param name="cultureName">The current culture name.</param>
        public string GetReleaseNote(string cultureName)
        {
            // With no parsed element the release note is empty rather than null.
            if (IsEmpty()) return string.Empty;

            // A FileName starting with "$" is looked up in the strings table; any other FileName
            // is returned as it stands.
            return GetString(FileName, cultureName);
        }
        /// <summary>
        /// Attempts to parse the specified element and create an object representation of the element.
        /// </summary>
        /// <param name="element">The element to parse.</param>
        /// <returns></returns>
        public override bool TryParse(XElement element)
        {
            if (!base.TryParse(element)) return false;
            // The element's text is the file name or a "$"-prefixed string key.
            FileName = element?.Value;
            return true;
        }
    }
}
