/*
 * Adds a flag marking an unofficial product, with its own code and version.
 */
namespace PelreLin.EvlaRia.Hub.Interface
{
    public interface IInstalledProduct2 : IInstalledProduct
    {
        bool IsUnOfficialProduct { get; set; }
        string UnOfficialProductCode { get; set; }
        System.Version UnOfficialVersion { get; set; }
    }
}
