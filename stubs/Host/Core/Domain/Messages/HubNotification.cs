// Stand-in for the host platform's notification hub pushes: each push is kept in the store, nothing leaves the machine.
using System;

namespace Nop.Core.Domain.Messages
{
    public class HubNotification : BaseEntity
    {
        public string CustomerGuid { get; set; }
        public int CustomerId { get; set; }
        public int? MessageInboxCategoryTypeId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}
