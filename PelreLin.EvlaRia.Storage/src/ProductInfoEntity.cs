/*
 * Catalog information for one product. Unlike ProductEntity, ReleaseTime and Version are kept as
 * plain text.
 */
namespace PelreLin.EvlaRia.Storage
{
    public class ProductInfoEntity : AuditableEntity
    {
        public string ProductId { get; set; }

        public string ProductName { get; set; }

        public string Description { get; set; }

        public string ReleaseTime { get; set; }

        public int VersionStatus { get; set; }

        public int CanDownload { get; set; }

        public string CategoryId { get; set; }

        public string Platform { get; set; }

        public string Arch { get; set; }

        public string Version { get; set; }
    }
}
