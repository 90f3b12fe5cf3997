/*
 * Entity base types and the installed-product record. Every entity has an int Id, used as the
 * table key. Auditable entities set both user fields to the current Windows account name and both
 * dates to the current UTC time when constructed, and this also happens before Map overwrites them
 * from stored columns.
 */
using System;
using System.Security.Principal;

namespace PelreLin.EvlaRia.Storage
{
    public class Entity
    {
        public int Id { get; set; }
    }

    public class AuditableEntity : Entity
    {
        public AuditableEntity()
        {
            CreatedBy = WindowsIdentity.GetCurrent().Name;
            UpdatedBy = WindowsIdentity.GetCurrent().Name;
            CreatedDate = DateTime.UtcNow;
            UpdatedDate = DateTime.UtcNow;
        }

        public string CreatedBy { get; set; }

        public string UpdatedBy { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime UpdatedDate { get; set; }
    }

    public class ProductEntity : AuditableEntity
    {
        public string ProductId { get; set; }

        public string ProductName { get; set; }

        public string CategoryId { get; set; }
        
        public string Platform { get; set; }

        public string Arch { get; set; }

        /// <summary>
        /// Stored as TEXT; DataSet parses it back with the Version constructor.
        /// </summary>
        public Version Version { get; set; }

        public int InstallStatus { get; set; }

        public string InstallPath { get; set; }

        public DateTime InstallDate { get; set; }

        public DateTime ReleaseTime { get; set; }

        public int VersionStatus { get; set; }
    }
}
