using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
	/// <summary>
	/// Contains a collection of <see cref="PackageReference"/> objects.
	/// </summary>
	public class PackageRefCollection : XmlElement, IEnumerable<IPackageRef>
	{
        const string ELEMENT_PACKAGE = "Package";

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageRefCollection"/> class.
        /// </summary>
        public PackageRefCollection()
		{
			PackageReferences = new List<IPackageRef>();
		}

		/// <summary>
		/// 一个IPackageRef的列表（依赖项或者先决条件）
		/// </summary>
		public IList<IPackageRef> PackageReferences { get; }

		/// <summary>
		/// 通过 XElement来构建一个 IPackageRef的集合
		/// Xml结构为 Prerequisites和Dependencies标签下的所有Package元素
		/// </summary>
		public override bool TryParse(XElement element)
		{
            // Unlike PackagePlugins, a null element returns false here, so a missing Prerequisites
            // or Dependencies section reports failure.
            if (element == null || !base.TryParse(element)) return false;

			// Only direct Package children are read; nested Package elements further down are
			// ignored.
			foreach (var packageElement in element.Elements(ELEMENT_PACKAGE))
			{
				var reference = new PackageReference();
				// Parsing a second element appends to the existing list rather than replacing it.
				if (reference.TryParse(packageElement))
                    PackageReferences.Add(reference);
			}

			return true;
		}

		/// <summary>
		/// Returns an enumerator that iterates through the <see cref="PackageReferences"/> collection.
		/// </summary>
		public IEnumerator<IPackageRef> GetEnumerator()
		{
			return PackageReferences.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the <see cref="PackageReferences"/> collection.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
