/*
 * A row linking one product id to one component id.
 */
namespace PelreLin.EvlaRia.Storage
{
    public class ProductComponentEntity : AuditableEntity
    {
        public string ProductId { get; set; }

        public string ComponentId { get; set; }
    }
}
