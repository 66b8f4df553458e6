// Stand-in for the host platform's generic attribute: a key/value pair attached to an entity (e.g. a customer's language).
namespace Nop.Core.Domain.Common
{
    public class GenericAttribute : BaseEntity
    {
        public int EntityId { get; set; }
        /// <summary>Short type name of the entity, e.g. "Customer".</summary>
        public string KeyGroup { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}
