using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace PelreLin.EvlaRia.Package.Interface
{
    /// <summary>
    /// A package archive and its manifest.
    /// </summary>
    public interface IPackage
    {
        FileInfo ArchiveFile { get; }
        IPackageManifest Manifest { get; }
        bool IsPatch { get; }
        bool IsComponent { get; }
        bool IsProduct { get; }
        bool IsCritical { get; set; }
        bool IsVisible { get; set; }
        bool IsExternal { get; set; }

        bool IsCompatibleWith(IPackageRef packageRef);
        IList<Assembly> GetPlugins(string directory);
        string GetPackageDefVer();
        string GetPackageId();
        string GetPackageName();
    }

    /// <summary>
    /// A reference from one package to another (prerequisite or dependency); Version may be a prefix such as "1.2".
    /// </summary>
    public interface IPackageRef : IXmlElement
    {
        Guid ComponentId { get; }
        string Platform { get; }
        string Arch { get; }
        string Version { get; }
        bool? Visible { get; }
        string InstallType { get; }
    }

    /// <summary>
    /// Resolves packages by reference or by package id.
    /// </summary>
    public interface IPackageCollection
    {
        IPackage GetPackage(IPackageRef packageRef);
        IPackage GetPackage(string packageId);
    }

    /// <summary>
    /// A collection of packages kept by identity.
    /// </summary>
    public interface IPackageRepository : IPackageCollection
    {
        void AddPackage(IPackage package);
        IList<IPackage> GetPackages();
        IPackage GetPackage(IPackageIdentity identity);
    }
}
