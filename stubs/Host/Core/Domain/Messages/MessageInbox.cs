// Stand-in for the host platform's inbox message between customers (FromUserId null: from the administration).
using System;
using Nop.Core.Domain.Customers;

namespace Nop.Core.Domain.Messages
{
    public class MessageInbox : BaseEntity
    {
        public int? FromUserId { get; set; }
        public Customer FromUser { get; set; }
        public int? ToUserId { get; set; }
        public Customer ToUser { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public bool ReadByReceiver { get; set; }
        public bool DeletedByReceiver { get; set; }
        public bool DeletedBySender { get; set; }
        public bool Notification { get; set; }
        public bool ShowInWaitingRoom { get; set; }
        /// <summary>The message this one answers (0: none).</summary>
        public int PreviousMessageId { get; set; }
        public int? ConsultationId { get; set; }
        public int? MessageInboxCategoryId { get; set; }
        public MessageInboxCategory MessageInboxCategory { get; set; }
        public int? MessageInboxCategoryTypeId { get; set; }
    }
}
