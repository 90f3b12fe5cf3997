using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    /// <summary>
    /// An immutable name, value and culture triple; equal names in different cultures are separate
    /// items.
    /// </summary>
    public class StringItem : IPackageStringItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StringItem"/> class.
        /// </summary>
        /// <param name="name">The name of the string item.</param>
        /// <param name="value">The value.</param>
        /// <param name="cultureName">The name of the culture the value is contained for.</param>
        public StringItem(string name, string value, string cultureName)
        {
            Name = name;
            Value = value;
            CultureName = cultureName;
        }

        /// <summary>
        /// Gets the name of the string item.
        /// </summary>
        /// <value>The name of the string item.</value>
        public string Name { get; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; }

        /// <summary>
        /// Gets the name of the culture the value is contained for.
        /// </summary>
        /// <value>The name of the culture the value is contained for.</value>
        public string CultureName { get; }
    }
}
