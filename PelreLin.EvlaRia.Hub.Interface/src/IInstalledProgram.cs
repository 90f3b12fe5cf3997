/*
 * Record of an installed program, held by product code, upgrade code, name, version and install
 * date.
 */
using System;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public interface IInstalledProgram
    {
        string ProductCode { get; set; }

        string UpgradeCode { get; set; }

        string Name { get; set; }

        Version Version { get; set; }

        DateTime InstallDate { get; set; }
    }
}
