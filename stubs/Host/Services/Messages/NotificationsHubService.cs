// Stand-in for the host platform's notification hub: each push to a customer's pages is recorded in the store.
using System;
using Host;
using Nop.Core.Domain.Messages;

namespace Nop.Services.Messages
{
    public interface INotificationsHubService
    {
        void UpdateCustomerNotificationsByType(string customerGuid, int customerId, int? messageInboxCategoryTypeId);
        void UpdateSpecialistMessagesCounter(string customerGuid, int customerId);
    }

    public class NotificationsHubService : INotificationsHubService
    {
        public void UpdateCustomerNotificationsByType(string customerGuid, int customerId, int? messageInboxCategoryTypeId) =>
            HostData.Insert(new HubNotification { Kind = nameof(UpdateCustomerNotificationsByType), CustomerGuid = customerGuid, CustomerId = customerId, MessageInboxCategoryTypeId = messageInboxCategoryTypeId, CreatedOnUtc = DateTime.UtcNow });

        public void UpdateSpecialistMessagesCounter(string customerGuid, int customerId) =>
            HostData.Insert(new HubNotification { Kind = nameof(UpdateSpecialistMessagesCounter), CustomerGuid = customerGuid, CustomerId = customerId, CreatedOnUtc = DateTime.UtcNow });
    }
}
