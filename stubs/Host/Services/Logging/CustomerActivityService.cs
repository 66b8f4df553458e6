// Stand-in for the host platform's activity log: entries recorded in the store.
using System;
using Host;
using Nop.Core.Domain.Logging;

namespace Nop.Services.Logging
{
    public interface ICustomerActivityService
    {
        ActivityLog InsertActivity(string systemKeyword, string comment, int entityId, int customerId);
    }

    public class CustomerActivityService : ICustomerActivityService
    {
        public ActivityLog InsertActivity(string systemKeyword, string comment, int entityId, int customerId) =>
            HostData.Insert(new ActivityLog { SystemKeyword = systemKeyword, Comment = comment, EntityId = entityId, CustomerId = customerId, CreatedOnUtc = DateTime.UtcNow });
    }
}
