/*
 * Sends usage events for launch, download, install, download and install together, and legacy
 * product detection. Each call runs asynchronously and returns a success flag.
 */
using PelreLin.EvlaRia.Package.Interface;
using System;
using System.Threading.Tasks;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public interface IDranoVelWebService
    {
        Task<bool> SendLaunchEventAsync();

        Task<bool> SendDownloadEventAsync(IPackage package);

        Task<bool> SendInstallEventAsync(IPackage package);

        Task<bool> SendDownloadAndInstallEventAsync(IPackage package);

        /// <summary>
        /// The user id is nullable, so this event can be sent without a user.
        /// </summary>
        Task<bool> SendLegacyProductsDetectEventAsync(Guid? userId);
    }
}
