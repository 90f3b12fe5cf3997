/*
 * Identifies a product by category, platform, architecture and version, with the version kept as a
 * string.
 */
using System;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public interface IProductIdentity
    {
        Guid CategoryId { get; set; }

        string Platform { get; set; }

        string Arch { get; set; }

        string Version { get; set; }
    }
}
