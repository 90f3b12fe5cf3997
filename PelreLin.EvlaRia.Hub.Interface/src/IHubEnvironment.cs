/*
 * Supplies the hub's temporary directories and network state. It gives a temporary directory per
 * package id, a shared temporary download directory, a network health check and connection-change
 * events, and it inherits ICleanup.
 */
using PelreLin.EvlaRia.Utility.Interface;
using System;
using System.IO;
using System.Threading.Tasks;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public interface IHubEnvironment : ICleanup
    {
        DirectoryInfo GetPackageTempDirById(string packageId);

        DirectoryInfo GetTempDownloadDirectory();

        Task<bool> CheckNetworkHealth();

        bool IsNetworkConnected { get; }

        event EventHandler<WebServiceConnectionChangedEventArgs> WebServiceConnectionChanged;
    }
}
