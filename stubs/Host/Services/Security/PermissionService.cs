// Stand-in for the host platform's permission service: a permission record of the store names the roles that hold it.
using System.Linq;
using Host;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Security;

namespace Nop.Services.Security
{
    public interface IPermissionService
    {
        bool Authorize(PermissionRecord permission);
    }

    public class PermissionService : IPermissionService
    {
        private readonly IWorkContext workContext;

        public PermissionService(IWorkContext workContext) => this.workContext = workContext;

        /// <summary>Whether one of the signed-in customer's roles holds the permission.</summary>
        public bool Authorize(PermissionRecord permission)
        {
            var record = HostData.Table<PermissionRecord>().FirstOrDefault(p => p.SystemName == permission.SystemName);
            var roles = (record?.CustomerRoleIds ?? "").Split(',').Select(r => r.Trim());
            return workContext.CurrentCustomer.GetCustomerRoleIds().Any(id => roles.Contains(id.ToString()));
        }
    }

    public static class StandardPermissionProvider
    {
        public static readonly PermissionRecord AccessAdminPanel = new PermissionRecord { SystemName = "AccessAdminPanel" };
    }
}
