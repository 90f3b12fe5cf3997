/*
 * Record of an installed product: identity fields, version, install status as a plain integer,
 * install path and dates. Every member is read-write.
 */
using System;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public interface IInstalledProduct
    {
        string ProductId { get; set; }

        string ProductName { get; set; }

        string CategoryId { get; set; }

        string Platform { get; set; }

        string Arch { get; set; }

        Version Version { get; set; }

        int InstallStatus { get; set; }

        string InstallPath { get; set; }

        DateTime InstallDate { get; set; }

        DateTime ReleaseTime { get; set; }
    }
}
