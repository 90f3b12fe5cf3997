/*
 * A catalog product offered as an update, linked to an installed product id and version, and
 * flagged when it is a patch.
 */
using System;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public interface IUpdateProduct : IProduct
    {
        bool IsPatchType { get; set; }

        string InstalledProductId { get; set; }

        Version InstalledVersion { get; set; }
    }
}
