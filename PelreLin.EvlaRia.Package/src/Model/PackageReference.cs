/*
 * Parses a Package reference element into identity attributes plus optional flags. TryParse first
 * stores the element through the base class. It then reads the required attributes directly and
 * the three nullable flags through ParseNullableBooleanAttribute, which depends on that stored
 * element.
 */
using System;
using System.Xml.Linq;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    /// <summary>
    /// Provides information about a package version and its location.
    /// </summary>
    public class PackageReference : XmlElement, IPackageRef
    {
        /// <summary>
        /// 获取/设置包含该引用的SpecifiedPackageInfo的Id
        /// </summary>
        public Guid ComponentId { get; private set; }

        /// <summary>
        /// 获取/设置平台
        /// </summary>
        public string Platform { get; private set; }

        /// <summary>
        /// 获取/设置 架构
        /// </summary>
        public string Arch { get; private set; }

        /// <summary>
        /// 获取/设置版本 
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// 获取/设置这个包装是否可见
        /// </summary>
        public bool? Visible { get; private set; }

        /// <summary>
        /// 获取/设置这个包装是否关键
        /// </summary>
        public bool? Critical { get; private set; }

        /// <summary>
        /// 获取/设置这个包是外部的还是内部的。
        /// </summary>
        public bool? External { get; private set; }

        /// <inheritdoc />
        public string InstallType { get; private set; }

        /// <summary>
        /// 通过XElement 来构建（Xml结构：Package元素，带有ComponentId、Platform、Arch、Version属性）
        /// </summary>
        public override bool TryParse(XElement element)
        {
            if (element == null || !base.TryParse(element))
                return false;

            // ComponentId, Platform, Arch and Version are read without a null check, so a missing
            // one throws rather than returning false, and Guid.Parse throws on a malformed id.
            ComponentId = Guid.Parse(element.Attribute(nameof(ComponentId)).Value);
            Platform = element.Attribute(nameof(Platform)).Value;
            Arch = element.Attribute(nameof(Arch)).Value;
            Version = element.Attribute(nameof(Version)).Value;
            // InstallType is optional and stays null when absent.
            InstallType = element.Attribute(nameof(InstallType))?.Value;
            ParseNullableBooleanAttribute(nameof(Visible));
            ParseNullableBooleanAttribute(nameof(Critical));
            ParseNullableBooleanAttribute(nameof(External));
            return true;
        }

        /// <summary>
        /// Finds the public instance property whose name equals the attribute name and sets it by
        /// reflection. An absent attribute gives null. A present one must be true or false in any
        /// letter case or bool.Parse throws, so for example Critical="True" sets Critical to true.
        /// </summary>
        private void ParseNullableBooleanAttribute(string attribute)
        {
            //GetType 获取类型 GetProperty返回具有指定的(字符串exact)名称的一种 公共属性
            var property = GetType().GetProperty(attribute, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            //获取attribute参数（字符串Visible|Critical|External） 的值
            if (TryGetAttribute(attribute, out string value))
                property.SetValue(this, bool.Parse(value));
            else
                property.SetValue(this, null);
        }
    }
}
