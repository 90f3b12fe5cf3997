using System.Xml.Linq;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    /// <summary>
    /// Represents a generic xml element, this class provides a base class for the 
    /// prerequisites, dependencies and other xml objects.
    /// </summary>
    public class XmlElement : IXmlElement
    {
        /// <summary>
        /// 解析得到的xml元素
        /// </summary>
        protected XElement xelement;

        /// <summary>
        /// 获取该元素的XElement。
        /// </summary>
        public XElement Xml => xelement;

        /// <summary>
        /// 将指定的元素解析为XElement(通过给xelement赋值来处理)
        /// Return:如果成功，则为true；否则为false。
        /// </summary>
        /// <param name="element">The element to parse.</param>
        public virtual bool TryParse(XElement element)
        {
            // Null is stored too, so a failed parse also leaves the instance empty.
            xelement = element;
            return xelement != null;
        }

        /// <summary>
        /// 检查元素中是否有任何内容
        /// </summary>
        /// <returns>Returns true if element has no content; otherwise, false.</returns>
        public virtual bool IsEmpty()
        {
            // The base definition of empty is only that no element was parsed; subclasses add
            // their own content checks.
            return xelement == null;
        }

        /// <summary>
        /// Attempts to get the value of the attribute with the given name.
        /// </summary>
        /// <param name="name">The name of the attribute that will be returned.</param>
        /// <param name="value">The value of the attribute that was found.</param>
        /// <returns>Returns true if found; otherwise, returns false.</returns>
        protected bool TryGetAttribute(string name, out string value)
        {
            // Value is empty, never null, on failure, so callers must check the return value
            // rather than the value.
            value = string.Empty;

            if (IsEmpty()) return false;

            //XName 的 隐式转换 为 XAttribute xelement.Attribute(name)
            var attribute = xelement.Attribute(name);
            if (attribute == null) return false;

            value = attribute.Value;
            return true;
        }

    }

    public class LocalizationXmlElement : XmlElement
    {
        /// <summary>
        /// Creates package string that related to localization.
        /// </summary>
        protected IPackageStrings strings;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizationXmlElement"/> class.
        /// </summary>
        /// <param name="strings"></param>
        public LocalizationXmlElement(IPackageStrings strings)
        {
            this.strings = strings;
        }

        /// <summary>
        /// Gets the string item which  starts with "$".
        /// </summary>
        /// <param name="name">The string item name which  starts with "$"</param>
        /// <param name="cultureName">The current culture name.</param>
        /// <returns></returns>
        public string GetString(string name, string cultureName)
        {
            if (string.IsNullOrEmpty(name)) return string.Empty;
            // Names without the "$" prefix are literal text and are returned unchanged; "$Title"
            // looks up "Title".
            if (!name.StartsWith("$", System.StringComparison.Ordinal)) return name;

            var key = name.Substring(1);
            // Throws if the instance was built with null strings.
            return strings.GetString(key, cultureName);
        }
    }
}
