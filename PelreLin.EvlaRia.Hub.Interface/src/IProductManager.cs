/*
 * Exposes the product catalog, installed products and available updates. Synchronize refreshes
 * them, and IsLoaded and IsSynchronizing report its state. Other members query installation by
 * product id, upgrade code or category. Events report synchronize progress and completion, and
 * changes to updates and installer availability.
 */
using PelreLin.EvlaRia.Package.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace PelreLin.EvlaRia.Hub.Interface
{
    /// <summary>
    /// A corresponding logic layer which manages products/installed products
    /// </summary>
    public interface IProductManager
    {
        event EventHandler<EventArgs> AllProductUpdatesChanged;

        event EventHandler<EventArgs> AvailableUpdatesChanged;

        event EventHandler<ProgressChangedEventArgs> SynchronizeProgressChanged;

        event EventHandler<EventArgs> SynchronizeCompleted;

        event EventHandler<EventArgs> InstallerAvailableChanged;

        IList<IProduct> Products { get; }

        IList<IInstalledProduct> InstalledProducts { get; }

        IList<IUpdateProduct> AvailableProductUpdates { get; }

        bool IsLoaded { get; }

        bool IsSynchronizing { get; }

        Task Synchronize();

        bool IsProductInstalledExist(string productId);

        bool IsProductUpgradeCodeInstalled(string upgradeCode);

        /// <summary>
        /// Returns the installed version for an upgrade code, unlike IsProductUpgradeCodeInstalled,
        /// which returns only a yes or no answer.
        /// </summary>
        Version ProductUpgradeCodeInstalledVersion(string upgradeCode);

        bool IsProductCategoryInstalled(string categoryId);

        IPackage GetCategoryInstalledPackage(string categoryId);

        /// <summary>
        /// Checks installer availability as its own asynchronous call, apart from Synchronize.
        /// </summary>
        Task CheckAvailableInstallerAsync();

    }
}
