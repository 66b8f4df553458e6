// Stand-in for the host platform's inbox: messages between customers, their categories and category types, and
// the record of e-mails and hub notifications (kept in the store; nothing leaves the machine).
using System;
using Nop.Core.Domain.Customers;

namespace Nop.Core.Domain.Messages
{
    public class MessageInbox : BaseEntity
    {
        public int? FromUserId { get; set; }
        public int ToUserId { get; set; }
        public Customer ToUser { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public bool ReadByReceiver { get; set; }
        public bool DeletedBySender { get; set; }
        public bool DeletedByReceiver { get; set; }
        public int? PreviousMessageId { get; set; }
        public int? MessageInboxCategoryId { get; set; }
        public int? MessageInboxCategoryTypeId { get; set; }
        public bool Notification { get; set; }
    }

    public class MessageInboxCategory : BaseEntity
    {
        /// <summary>A MessageInboxCategoryTypes member's name.</summary>
        public string SystemName { get; set; }
        public string Name { get; set; }
    }

    public class MessageInboxCategoryType : BaseEntity
    {
        /// <summary>A MessageInboxCategoryTypeTypes member's name.</summary>
        public string SystemName { get; set; }
        public string Name { get; set; }
    }

    public enum MessageInboxCategoryTypes
    {
        ReportsAskForUpdate = 1,
        Message = 2,
        IsSenderContact = 3,
        ViewAndRespond = 4,
        Questionnaires = 5
    }

    public enum MessageInboxCategoryTypeTypes
    {
        PatientConversation = 1,
        PractitionerConversation = 2,
        ForMyInbox = 3,
        Nutritionist = 4,
        UserReceivesNewQuestionnaires = 5
    }

    /// <summary>An e-mail the site would send, recorded instead.</summary>
    public class QueuedEmail : BaseEntity
    {
        /// <summary>The workflow message that made it.</summary>
        public string Template { get; set; }
        public int? ToCustomerId { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public int LanguageId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    /// <summary>A push to a customer's open pages through the notification hub, recorded instead.</summary>
    public class HubNotification : BaseEntity
    {
        public string Kind { get; set; }
        public string CustomerGuid { get; set; }
        public int CustomerId { get; set; }
        public int? MessageInboxCategoryTypeId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}
