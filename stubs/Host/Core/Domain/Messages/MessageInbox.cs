// Stand-in for the host platform's inbox messages with their categories, and the e-mails and hub notifications
// recorded instead of being sent.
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
        public int? ConsultationId { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public bool ReadByReceiver { get; set; }
        public bool DeletedByReceiver { get; set; }
        public bool DeletedBySender { get; set; }
        public bool Notification { get; set; }
        public bool ShowInWaitingRoom { get; set; }
        public int? PreviousMessageId { get; set; }
        public int? MessageInboxCategoryId { get; set; }
        public int? MessageInboxCategoryTypeId { get; set; }
    }

    public class MessageInboxCategory : BaseEntity
    {
        public string SystemName { get; set; }
    }

    public class MessageInboxCategoryType : BaseEntity
    {
        public string SystemName { get; set; }
    }

    /// <summary>System names of the inbox categories.</summary>
    public enum MessageInboxCategoryTypes
    {
        PublicMessages,
        FromPatient,
        Notifications
    }

    /// <summary>System names of the inbox category types.</summary>
    public enum MessageInboxCategoryTypeTypes
    {
        Messages,
        Incoming
    }

    /// <summary>An e-mail as it would have been queued: recorded, nothing leaves the machine.</summary>
    public class QueuedEmail : BaseEntity
    {
        public string Template { get; set; }
        public string To { get; set; }
        public int? CustomerId { get; set; }
        public int? ConsultationId { get; set; }
        public int LanguageId { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    /// <summary>A notification pushed to a customer's open pages through the notification hub: recorded only.</summary>
    public class HubNotification : BaseEntity
    {
        public string Kind { get; set; }
        public string CustomerGuid { get; set; }
        public int CustomerId { get; set; }
        public int? MessageInboxCategoryTypeId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}
