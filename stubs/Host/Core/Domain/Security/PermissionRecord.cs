// Stand-in for the host platform's permission record and the customer roles holding it.
namespace Nop.Core.Domain.Security
{
    public class PermissionRecord : BaseEntity
    {
        public string SystemName { get; set; }
        /// <summary>Comma-separated ids of the customer roles that hold the permission.</summary>
        public string CustomerRoleIds { get; set; }
    }
}
