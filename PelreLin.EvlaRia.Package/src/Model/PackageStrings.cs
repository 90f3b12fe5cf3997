using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Utility;

namespace PelreLin.EvlaRia.Package.Model
{
    /// <summary>
    /// Provide localization information
    /// </summary>
    public class PackageStrings : XmlElement, IPackageStrings
    {
        private readonly List<IPackageStringItem> stringItems;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageStrings"/> class.
        /// </summary>
        public PackageStrings()
        {
            stringItems = new List<IPackageStringItem>();
        }

        public string DefaultCultureName { get; set; }

        public IList<IPackageStringItem> StringItems => stringItems;

        /// <summary>
        /// Gets the string by name and culture name.
        /// </summary>
        /// <param name="name">The string name.</param>
        /// <param name="cultureName">The current culture name.</param>
        public string GetString(string name, string cultureName)
        {
            //将通用区域名转换为支持的文化特定区域名。
            var scopeCulture = CultureConvertor.NeutralToSpecific(cultureName, SupportCultureNames(), CultureInfo.GetCultureInfo(DefaultCultureName));
            //当前区域名不为null则将其赋值
            if (scopeCulture != null) cultureName = scopeCulture.Name;
            // A blank culture name falls back to DefaultCultureName.
            cultureName = string.IsNullOrWhiteSpace(cultureName) ? DefaultCultureName : cultureName;
            //Return:
            //    如果 null 或 Empty，则为空字符串，否则为value
            if (string.IsNullOrWhiteSpace(name)) return string.Empty;

            //文化名、字符串名要相同 找到对应的值
            var str = stringItems.FirstOrDefault(i =>
                string.Equals(i.Name, name, StringComparison.Ordinal) &&
                string.Equals(i.CultureName, cultureName, StringComparison.OrdinalIgnoreCase));
            if (str != null) return str.Value;

            return stringItems.FirstOrDefault(i =>
                string.Equals(i.Name, name, StringComparison.Ordinal) &&
                string.Equals(i.CultureName, DefaultCultureName, StringComparison.OrdinalIgnoreCase))?.Value;
        }

        /// <summary>
        /// The culture names come from the parsed items, so a culture that holds no String elements
        /// is not listed.
        /// </summary>
        public IList<string> SupportCultureNames() => stringItems.Select(S => S.CultureName).Distinct().ToList();

        /// <summary>
        /// Attempts to parse the specified element and create an object representation of the element.
        /// </summary>
        /// <param name="element">The element to parse.</param>
        /// <returns></returns>
        public override bool TryParse(XElement element)
        {
            if (!base.TryParse(element)) return false;

            // Clearing first makes a re-parse replace the strings instead of adding to them.
            stringItems.Clear();

            var cultures = element?.Elements("Culture");
            if (cultures == null) return false;

            // A Strings element with no Culture children is a valid empty table.
            if (cultures.ToList().Count == 0) return true;

            foreach (var culture in cultures)
            {
                // Missing Name attributes on Culture or String throw; duplicate names are all
                // kept, and the first one wins on lookup.
                var cultureName = culture.Attribute("Name").Value;
                var strings = culture.Elements("String");
                foreach (var str in strings)
                {
                    var name = str.Attribute("Name").Value;
                    var value = str.Value;
                    stringItems.Add(new StringItem(name, value, cultureName));
                }
            }

            return true;
        }

        /// <summary>
        /// Gets a value indicating whether this instance contains any data.
        /// </summary>
        /// <returns>A value indicating whether this instance contains any data.</returns>
        public override bool IsEmpty()
        {
            if (base.IsEmpty()) return true;

            //是否包含任何元素
            return !stringItems.Any();
        }

    }
}
