using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    /// <summary>
    /// Contains a collection of IPackagePlugin objects.
    /// </summary>
    public class PackagePlugins : XmlElement, IPackagePlugins
    {
        const string ELEMENT_PLUGIN = "Plugin";

        /// <summary>
        /// Initializes a new instance of the <see cref="PackagePlugins"/> class.
        /// </summary>
        public PackagePlugins()
        {
            // The list is created once and never replaced (each parse clears it), so callers may
            // hold a reference to it across parses.
            PluginCollection = new List<IPackagePlugin>();
        }

        /// <summary>
        /// A list of IPackagePlugin objects
        /// </summary>
        public IList<IPackagePlugin> PluginCollection { get; }

        /// <summary>
        /// Attempts to parse the specified element and create an object representation of the element.
        /// </summary>
        /// <param name="element">The element to parse.</param>
        /// <returns></returns>
        public override bool TryParse(XElement element)
        {
            // A null element still reports success with an empty list; callers cannot tell a
            // missing Plugins section from an empty one by the return value.
            if (!base.TryParse(element)) return true;

            var plugins = element?.Elements(ELEMENT_PLUGIN);
            if (plugins == null) return false;

            //通过element构建IPackagePlugin的List
            PluginCollection.Clear();
            foreach (var item in plugins)
            {
                // Plugin elements that fail to parse are skipped silently, so the collection holds
                // only parsed entries in document order.
                var plugin = new PackagePlugin();
                if (plugin.TryParse(item))
                    PluginCollection.Add(plugin);
            }

            return true;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the Plugins collection.
        /// </summary>
        public IEnumerator<IPackagePlugin> GetEnumerator()
        {
            return PluginCollection.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the Plugins collection.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }
}
