using System.IO;

namespace PelreLin.EvlaRia.Package.Model
{
    /// <summary>
    /// Provides a base class for loading XML file
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class XmlFileLoader<T>
    {
        /// <summary>
        /// Loads the specified XML.
        /// </summary>
        /// <param name="xml">The XML.</param>
        /// <returns></returns>
        public abstract T Load(string xml);

        /// <summary>
        /// Loads the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        public abstract T Load(Stream stream);
    }
}
