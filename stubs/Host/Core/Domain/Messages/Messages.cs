// Stand-in for the host platform's messaging entities: e-mail accounts and queued e-mails (recorded, never sent),
// inbox messages with their categories, and hub notifications (recorded).
using System;

namespace Nop.Core.Domain.Messages
{
    public class EmailAccountSettings
    {
        public int DefaultEmailAccountId { get; set; }
    }

    public class EmailAccount : BaseEntity
    {
        public string Email { get; set; }
        public string DisplayName { get; set; }
    }

    public enum QueuedEmailPriority
    {
        Low = 0,
        High = 5
    }

    public class QueuedEmail : BaseEntity
    {
        public QueuedEmailPriority Priority { get; set; }
        public string From { get; set; }
        public string FromName { get; set; }
        public string To { get; set; }
        public string CC { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public int EmailAccountId { get; set; }
        public string AttachmentFileName { get; set; }
        public byte[] Attachment { get; set; }
    }

    public class MessageInbox : BaseEntity
    {
        public int? FromUserId { get; set; }
        public int ToUserId { get; set; }
        public Customers.Customer ToUser { get; set; }
        public bool DeletedBySender { get; set; }
        public bool DeletedByReceiver { get; set; }
        public int? PreviousMessageId { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool ReadByReceiver { get; set; }
        public int? MessageInboxCategoryId { get; set; }
        public int? MessageInboxCategoryTypeId { get; set; }
        public bool Notification { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class MessageInboxCategory : BaseEntity
    {
        public string SystemName { get; set; }
    }

    public class MessageInboxCategoryType : BaseEntity
    {
        public string SystemName { get; set; }
    }

    public enum MessageInboxCategoryTypes
    {
        GeneralMessages = 1,
        ReportsAskForUpdate = 2,
        Message = 3,
        IsSenderContact = 4,
        ViewAndRespond = 5,
        Questionnaires = 6
    }

    public enum MessageInboxCategoryTypeTypes
    {
        SystemGenericMessages = 1,
        PatientConversation = 2,
        PractitionerConversation = 3,
        ForMyInbox = 4,
        Nutritionist = 5,
        UserReceivesNewQuestionnaires = 6
    }

    /// <summary>A push to a customer's open pages, recorded instead of sent.</summary>
    public class HubNotification : BaseEntity
    {
        /// <summary>The hub call that made it.</summary>
        public string Kind { get; set; }
        public string CustomerGuid { get; set; }
        public int CustomerId { get; set; }
        public int? MessageInboxCategoryTypeId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}
