using System;
using System.Collections.Generic;
using System.Linq;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Shell.Core;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Logger;
using System.Windows;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// Preview view model.
    /// </summary>
    public class PreviewViewModel : ConfigureViewModel
    {
        /// <summary>
        /// all installed products packageInfo
        /// </summary>
        private readonly List<ProductPackageInfo> packagesInfoList = new List<ProductPackageInfo>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PreviewViewModel"/> class.
        /// </summary>
        public PreviewViewModel()
        {
            // 1、Get Other Installed Products PackageInfo
            this.GetDependentPackagesInfo();
            // 2、Init preview components
            this.InitializeComponents();
            // 3、Check UnInstall Packages
            this.CheckUninstallPackages();
        }
        
        #region Check dependencies

        /// <summary>
        /// Get dependent packages infor.
        /// The package currently be used not ui component info can be shown/selected:
        /// 1、packages under the top node: Foundation/Configuration/Domain/ExperienceDefinition.
        /// 2、System Platform :the components which belong to it.
        /// </summary>
        private void GetDependentPackagesInfo()
        {
            // 1、Get all installed products from db.
            // Product installation status is installed when InstallStatus = 2 and LocalInstall = true 
            // InstallStatus is true but LocalInstall is false ,it mean installed other version ,for example ,it mean installed V 1.2 and installing v1.0 now.
            IList<ProductEntity> productEntity = this.GetAllInstalledProductsFromDB();

            // 2、Get These Products Dependent Basic Packages, 
            // 2.1 Main Product System Platform ：“Configuration/Foundation” comps
            // 2.2 ApplicationSuite : "Domain/ExperienceDefinition" comps
            this.GetPackageInfoForOtherInstalledProducts(productEntity);
        }


        /// <summary>
        /// All Installed Products From DB
        /// </summary>
        /// <returns>productEntity List</returns>
        private IList<ProductEntity> GetAllInstalledProductsFromDB()
        {
            // InstallStatus is true but LocalInstall is false ,it mean installed other version ,for example ,it mean installed V 1.2 and installing v1.0 now.
            IList<ProductEntity> productEntityList = new List<ProductEntity>();
            // Only rows with status 2 are read. Each one is then kept only if its package can be
            // found and reports itself installed locally, so a row for another installed version
            // of a product is dropped.
            IEnumerable<ProductEntity> productEntitys = this.InstallationManager.ProductRepo.GetProducts().Where(p => p.InstallStatus == (int)ProductInstallState.Installed);
            if (productEntitys.Any())
            {
                foreach (var product in productEntitys)
                {
                    if (this.CheckProductLocalInstallState(product.ProductId))
                    {
                        productEntityList.Add(product);
                    }
                }

      
                // Sorting by category and then by descending version makes the first entry for
                // each category and core upgrade code the newest one. Later entries are dropped,
                // so of versions 1.2 and 1.0 only 1.2 is kept.
                List<ProductEntity> entityOut = new List<ProductEntity>();
                //每一个产品的某个版本的某个升级包，能找到本地对应的安装包的才筛选进来，这样比较合理

                var productAll = productEntityList.OrderBy(p => p.CategoryId ).ThenByDescending(p => p.Version );
                foreach (var product in productAll)
                {
                    // The comparison ignores case, and two null upgrade codes count as equal.
                    // Products without a core component therefore collapse to one entry per
                    // category. The codes are looked up again for every pair compared.
                    var any = entityOut.Any(p => String.Equals(p.CategoryId, product.CategoryId, StringComparison.OrdinalIgnoreCase)
                                                 &&
                                                 string.Equals(GetInstalledProductUpgradeCode(p),
                                                     GetInstalledProductUpgradeCode(product),
                                                     StringComparison.OrdinalIgnoreCase));
                    if (!any)
                    {
                        entityOut.Add(product);
                    }

                }

                productEntityList = entityOut;
            }

            return productEntityList;
        }

        private string GetInstalledProductUpgradeCode(ProductEntity product)
        {
            // Every entry reaching here passed CheckProductLocalInstallState, so its package was
            // found.
            var productPackage = PackageProvider.GetPackage(product.ProductId);
            var coreComponent = productPackage.GetCoreComponent(PackageProvider);
            return coreComponent?.GetPackageUpgradeCode();
        }



        /// <summary>
        /// Get ProductRelate Package
        /// </summary>
        /// <param name="productEntity">productEntity</param>
        private void GetPackageInfoForOtherInstalledProducts(ICollection<ProductEntity> productEntity)
        {
            if (productEntity == null || productEntity.Count <= 0)
            {
                return;
            }
            // get productEntity info from db.
            var curproduct = this.InstallContext.ProductPackage.GetPackageId();

            foreach (ProductEntity product in productEntity)
            {
                // The product being handled is skipped, so its own dependencies are not counted as
                // needed by another product. The id comparison is ordinal and case-sensitive.
                if (curproduct==product.ProductId)
                {
                    continue;
                }
                //	Get Product Corresponding Package
                IPackage productPackage = this.PackageProvider.GetPackage(product.ProductId);
                //	1、Get Basic Packages
                //	System Platform: Foundation/Configuration comps
                //	ApplicationSuite: Domain/ExperienceDefinition
                GetDependentPackages(productPackage, product.ProductName, product.Version );
            }
        }

        /// <summary>
        /// Get packages by package product.
        /// Recursion.
        /// </summary>
        /// <param name="productPackage">package product</param>
        /// <param name="productName">product name</param>
        private void GetDependentPackages(IPackage productPackage, string productName,Version  version)
        {
            var manifest = productPackage?.Manifest;
            if (manifest == null)
            {
                return;
            }
            foreach (var pkgRef in manifest.Dependencies)
            {
                IPackage pkg = this.PackageProvider.GetPackage(pkgRef);
                if (pkg == null)
                {
                    continue;
                }

                // Product:Uiplugin list.
                // These dependencies were unknow whether need for other product installation.
                if (pkg.IsProduct)
                {
                    // Nested products are flattened: their dependencies are recorded under the
                    // outer product's name and version.
                    GetDependentPackages(pkg,productName,version);
                }               
                else
                {
                    var packageId = pkg.GetPackageId();
                    // Duplicate entries are allowed, because lookups only test whether a PackageId
                    // exists.
                    this.packagesInfoList.Add(new ProductPackageInfo()
                                                  {PackageId = packageId, ProductName = productName ,ProductVersion = version });
                }              
            }              
        }

        /// <summary>
        /// Check whether the product has been installed.
        /// </summary>
        /// <param name="productId">The product package id.</param>
        /// <returns>The bool result.</returns>
        private bool CheckProductLocalInstallState(string productId)
        {
            IPackage installPackage = this.PackageProvider.GetPackage(productId);
            if (installPackage == null)
            {
                return false;
            }

            return installPackage.IsProductInstalled(PackageProvider);
        }

        /// <summary>
        /// Check uninstall packages.
        /// </summary>
        private void CheckUninstallPackages()
        {
            // Just for uninstallation at packages check phase.
            if (this.InstallContext.InstallMode != InstallMode.Uninstall ||
                this.Configuration.PackagesToInstall.Count != 0)
            {
                // Only an uninstall whose package list came out empty ends here, reporting success
                // as already uninstalled. This relies on the constructor having run
                // ArrangePackages before this check.
                return;
            }
             
            // The result must be set before OnUninstallCompleted so that completion sees the
            // success message.
            this.InstallContext.Result = new InstallResult()
            {
                Success = true,
                Message = Assets.Resources.ResultUninstallAlreadyUninstalledMessage
            };

            this.InstallContext.OnUninstallCompleted();
        }
        #endregion

        #region Component Tree Logic

        #region Implement Packages behavior(hide packages)

        /// <summary>
        /// Init packages.
        /// ArrangePackages is implement by different page, for example, Preview Page, Configuration Page
        /// </summary>
        private void InitializeComponents()
        {
            ResolveProductWithShell();
        }

        /// <summary>
        /// Resolve product with shell.
        /// </summary>
        private void ResolveProductWithShell()
        {
            CreateProductComponentItem(InstallContext.ProductPackage);

            ReorderCompsForUninstallProductPatch();

            // Now need to manage selected components (users cannot change their config)
            // in preview page,if a package is not be installed ,hide the package
            //  in configuration page,if a package is not be installed,the package will be locked to selected
            this.ArrangePackages();
        }

        /// <summary>
        /// Put patch to end of component list.
        /// To make sure patch uninstall command executed after it's revert command.
        /// </summary>
        private void ReorderCompsForUninstallProductPatch()
        {
            if (!(InstallContext.InstallMode == InstallMode.Uninstall))
            {
                return;
            }

            var isPatch = InstallContext.ProductPackage.IsProductPatch(PackageProvider);
            if (!isPatch)
            {
                return;
            }

            // look for first patch among comps
            for (int i = 0; i < Components.Count; i++)
            {
                var isPackagePatch = Components[i].Package.IsPatch;
                if (!isPackagePatch)
                {
                    continue;
                }

                // if found one, move to end and break
                Components.Move(i, Components.Count - 1);
                break;
            }

        }

        /// <summary>
        /// Inherit this function, support to create specified component item.
        /// Recursion.
        /// </summary>
        /// <param name="productPackage">package.</param>
        protected override void CreateProductComponentItem(IPackage productPackage)
        {
            if (productPackage?.Manifest == null)
            {
                return;
            }
            
            // Dependencies are walked in reverse manifest order, so components are added
            // last-to-first. Nested products are expanded at their own position.
            foreach (IPackageRef pkgRef in Enumerable.Reverse(productPackage.Manifest.Dependencies))
            {
                IPackage dependency = PackageProvider.GetPackage(pkgRef);

                if (dependency == null)
                {
                    ExitForMissingPackage(pkgRef);
                    return;
                }

                if (dependency.IsProduct)
                {
                    // if nested product, recurse for nested product
                    CreateProductComponentItem(dependency);
                }
                else
                {
                    AddComponentItem(dependency);
                }
            }
        }

        /// <summary>
        /// A missing dependency ends the application after the message, so the preview never shows
        /// a partial list. Without a current application the method only returns. (The WPF calls
        /// stay in this method, so the preview runs where WPF is not loaded.)
        /// </summary>
        private static void ExitForMissingPackage(IPackageRef pkgRef)
        {
            MessageBox.Show(Assets.Resources.ComponentsMsgMissingPackage);
            LogService.Error("CreateComponentItem", string.Format("Cannot find component {0}-{1}-{2}-{3}",pkgRef.ComponentId,
                pkgRef.Arch,
                pkgRef.Platform,
                pkgRef.Version));
                    
            Application.Current?.Shutdown(1619);
        }

        /// <summary>
        /// Init and add component item to Components.
        /// Hide the packages which are needed by other installed products or are shared with other packages.
        /// In preview page only or other way? Need clear.
        /// </summary>
        /// <param name="package">The package.</param>
        private void AddComponentItem(IPackage package)
        {
            // External packages are never listed.
            if (package.IsExternal)
            {
                return;
            }

            // Components that any other installed product depends on are not offered for removal.
            // This is why packagesInfoList must be filled before components are built.
            bool isNeededByOtherProducts = this.IsNeededByOtherInstalledProducts(package);
            if (isNeededByOtherProducts)
            {
                return;
            }

            // Must run before this package is added. If an earlier component has the same product
            // code, this package becomes that component's BasePackage and is itself hidden.
            bool isBasePackage = this.IsBasePkgInComponentsList(package);

            package.IsVisible = !isBasePackage;
            // Create ConfigureComponent from package
            PreviewComponent configComponent = new PreviewComponent(package, this.PackageProvider);
            bool isPackageInstalled = this.IsPackageInstalled(package);

            // Shared components are never listed.
            if (configComponent.IsShared)
            {
                return;
            }

            // if package is installed, mark it as checked and immutable
            if (isPackageInstalled)
            {
                // It is the related component that gets added, and only when the package is
                // installed. Packages that are not installed are left out entirely.
                ConfigureComponent basePackage = configComponent.RelatedComponent;

                basePackage.IsSelected = true;
                basePackage.IsVisible = !isBasePackage;
                this.Components.Add(basePackage);
            }
        }


        private bool IsBasePkgInComponentsList(IPackage package)
        {
          var packageProductCode = package.GetPackageProductCode();
            foreach (ConfigureComponent configureComponent in this.Components)
            {
                var componentProductCode = configureComponent.Package.GetPackageProductCode();
                // The comparison is ordinal and case-sensitive, and two packages without a product
                // code compare equal.
                if (packageProductCode == componentProductCode)
                {
                    PreviewComponent previewComponent = configureComponent as PreviewComponent;
                    if (previewComponent != null)
                    {
                        previewComponent.BasePackage = package;
                    }

                    return true;
                }
            }

            return false;
        }

        private bool IsNeededByOtherInstalledProducts(IPackage package)
        {
            if (this.packagesInfoList.Count == 0)
            {
                return false;
            }

            // Matching uses the exact PackageId only. Product name and version play no part.
            string packageId = package.GetPackageId();
            return this.packagesInfoList.Exists(p => p.PackageId == packageId);
        }

        /// <summary>
        /// Arrange selected packages.
        /// </summary>
        protected override void ArrangePackages()
        {
            List<IPackage> pkgList = new List<IPackage>();
            PackageRepository packageRepository = new PackageRepository();

            // re-arrange selected packages in same level
            foreach (ConfigureComponent config in this.Components)
            {
                if (!config.IsSelected)
                {
                    continue;
                }

                InstallPackageAnalyzer installPackageAnalyzer = new InstallPackageAnalyzer(config.Package,
                                                                                            this.PackageProvider);
                // Each selected component is expanded into all of its components. Only installed
                // ones that are neither external nor products are kept.
                installPackageAnalyzer.Analyze();

                var listNew = installPackageAnalyzer.GetAllComponents();

                foreach (var p in listNew)
                {
                    if (p.IsExternal || p.IsProduct)
                    {
                        continue;
                    }

                    if (!this.IsPackageInstalled(p))
                    {
                        continue;
                    }                    

                    packageRepository.AddPackage(p);

                }

                // The selected package itself is added without the installed check that its
                // sub-components pass through.
                if (!config.Package.IsProduct)
                {
                    packageRepository.AddPackage(config.Package);
                }
            }

            pkgList.AddRange(packageRepository.GetPackages());

            // If Configuration is null, the arranged list is discarded.
            this.Configuration?.SetPackagesToInstall(pkgList.Select(pkg => new InstallPackage2(pkg)).OfType<IInstallPackage>().ToList());
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Dependent package info.
    /// </summary>
    public class ProductPackageInfo
    {
        /// <summary>
        /// Gets or sets packageId.
        /// </summary>
        public string PackageId { get; set; }

        /// <summary>
        /// Gets or sets ProductName.
        /// </summary>
        public string ProductName { get; set; }

        public Version ProductVersion { get; set; }
    }
}
