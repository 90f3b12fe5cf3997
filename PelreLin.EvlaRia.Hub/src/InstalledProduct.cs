/*
 * Plain records of installed software. InstalledProduct copies its fields from a storage
 * ProductEntity or is filled through setters. Its Entity getter returns the entity it was built
 * from, or on first access builds one from the current property values and keeps it.
 * InstalledProduct2 adds unofficial-build data, and InstalledProduct3 adds a VersionStatus plus
 * its own entity that carries that status. InstalledProgram is a separate record of product and
 * upgrade codes, name, version and install date.
 */
using System;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Hub
{
    public class InstalledProduct : IInstalledProduct
    {
        /// <summary>
        /// Held so that Entity returns this same object. It stays null after the parameterless
        /// constructor until Entity is first read.
        /// </summary>
        private ProductEntity entity;

        /// <summary>
        /// Copies each field once; later setter calls change only the properties, not the kept
        /// entity.
        /// </summary>
        public InstalledProduct(ProductEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            this.entity = entity;
            this.ProductId = entity.ProductId;
            this.ProductName = entity.ProductName;
            this.CategoryId = entity.CategoryId;
            this.Platform = entity.Platform;
            this.Arch = entity.Arch;
            this.Version = entity.Version;
            this.InstallStatus = entity.InstallStatus;
            this.InstallPath = entity.InstallPath;
            this.InstallDate = entity.InstallDate;
            this.ReleaseTime = entity.ReleaseTime;
        }

        public InstalledProduct()
        {
        }

        public string ProductId { get; set; }
        public string ProductName { get; set; }
        public string CategoryId { get; set; }
        public string Platform { get; set; }
        public string Arch { get; set; }
        public Version Version { get; set; }
        public int InstallStatus { get; set; }
        public string InstallPath { get; set; }
        public DateTime InstallDate { get; set; }
        public DateTime ReleaseTime { get; set; }
        /// <summary>
        /// Built from the property values at the moment of first access and then cached, so setter
        /// changes made afterwards are not copied into it.
        /// </summary>
        public ProductEntity Entity
        {
            get
            {
                if (this.entity == null)
                {
                    this.entity = new ProductEntity()
                    {
                        ProductId = this.ProductId,
                        ProductName = this.ProductName,
                        CategoryId = this.CategoryId,
                        Platform = this.Platform,
                        Arch = this.Arch,
                        Version = this.Version,
                        InstallStatus = this.InstallStatus,
                        InstallPath = this.InstallPath,
                        InstallDate = this.InstallDate,
                        ReleaseTime = this.ReleaseTime,
                    };
                }

                return entity;
            }
        }
    }

    /// <summary>
    /// Carries unofficial-build fields. ApplicationCategory.InstalledVersion shows
    /// UnOfficialVersion in place of the package display version when it is set. Only a
    /// parameterless constructor exists, so every value arrives through setters.
    /// </summary>
    public class InstalledProduct2 : InstalledProduct, IInstalledProduct2
    {
        public bool IsUnOfficialProduct { get; set; }
        public string UnOfficialProductCode { get; set; }
        public Version UnOfficialVersion { get; set; }

        public InstalledProduct2()
        {
        }
    }

    /// <summary>
    /// Keeps VersionStatus, which the entity stores as an int.
    /// </summary>
    public class InstalledProduct3 : InstalledProduct, IInstalledProduct3
    {
        /// <summary>
        /// This field is separate from the base class's private field of the same name, and this
        /// class's constructor sets only this one.
        /// </summary>
        private ProductEntity entity;

        public InstalledProduct3(ProductEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            this.entity = entity;
            this.ProductId = entity.ProductId;
            this.ProductName = entity.ProductName;
            this.CategoryId = entity.CategoryId;
            this.Platform = entity.Platform;
            this.Arch = entity.Arch;
            this.Version = entity.Version;
            this.InstallStatus = entity.InstallStatus;
            this.InstallPath = entity.InstallPath;
            this.InstallDate = entity.InstallDate;
            this.ReleaseTime = entity.ReleaseTime;
            // Casting the stored int succeeds for any value, including one outside the enum's
            // named members.
            this.VersionStatus = (VersionStatus)entity.VersionStatus;
        }

        public InstalledProduct3()
        {
        }


        /// <summary>
        /// Declared with new, so it hides the base getter rather than overriding it. Code holding
        /// the object as InstalledProduct runs the base getter instead.
        /// </summary>
        public new ProductEntity Entity
        {
            get
            {
                if (this.entity == null)
                {
                    this.entity = new ProductEntity()
                    {
                        ProductId = this.ProductId,
                        ProductName = this.ProductName,
                        CategoryId = this.CategoryId,
                        Platform = this.Platform,
                        Arch = this.Arch,
                        Version = this.Version,
                        InstallStatus = this.InstallStatus,
                        InstallPath = this.InstallPath,
                        InstallDate = this.InstallDate,
                        ReleaseTime = this.ReleaseTime,
                        VersionStatus = (int)this.VersionStatus,
                    };
                }

                return entity;
            }
        }

        public VersionStatus VersionStatus { get; set; }
    }

    /// <summary>
    /// Record of an installed program by product code, upgrade code, name, version and install
    /// date; it has no logic.
    /// </summary>
    public class InstalledProgram : IInstalledProgram
    {
        public string ProductCode { get; set; }
        public string UpgradeCode { get; set; }
        public string Name { get; set; }
        public Version Version { get; set; }
        public DateTime InstallDate { get; set; }

        public InstalledProgram()
        {
        }
    }
}
