// Stand-in for the host platform's notification hub: each push to a customer's pages is recorded in the store.
using System;
using Host;
using Nop.Core.Domain.Messages;

namespace Nop.Services.Messages
{
    public interface INotificationsHubService
    {
        void UpdateCustomerNotificationsByType(string customerGuid, int customerId, int? messageInboxCategoryTypeId);
    }

    public class NotificationsHubService : INotificationsHubService
    {
        public void UpdateCustomerNotificationsByType(string customerGuid, int customerId, int? messageInboxCategoryTypeId) =>
            HostData.Insert(new HubNotification { CustomerGuid = customerGuid, CustomerId = customerId, MessageInboxCategoryTypeId = messageInboxCategoryTypeId, CreatedOnUtc = DateTime.UtcNow });
    }
}
