// Stand-in for the host platform's messaging entities: e-mail accounts and queued e-mails (recorded, never sent),
// inbox messages (FromUserId null: from the administration) with their categories and states, and hub notifications (recorded).
using System;
using System.ComponentModel;
using Nop.Core.Domain.Customers;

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

    public class MessageInboxCategory : BaseEntity
    {
        public string Name { get; set; }
        /// <summary>A MessageInboxCategoryTypes member name.</summary>
        public string SystemName { get; set; }
        public int DisplayOrder { get; set; }
        public bool Active { get; set; }
        public bool PatientsOnly { get; set; }
        public bool CustomerCanReply { get; set; }
    }

    public class MessageInboxCategoryType : BaseEntity
    {
        public string Name { get; set; }
        /// <summary>A MessageInboxCategoryTypeTypes member name.</summary>
        public string SystemName { get; set; }
        public int DisplayOrder { get; set; }
    }

    /// <summary>System names of the categories; the description is the resource key of the name shown.</summary>
    public enum MessageInboxCategoryTypes
    {
        GeneralMessages = 1,
        [Description("Messages.Category.Administrative")] Administrative,
        [Description("Messages.Category.SharedPatient")] SharedPatient,
        [Description("Messages.Category.ConsultationAppointment")] ConsultationAppointment,
        [Description("Messages.Category.SpecialistCommunication")] SpecialistCommunication,
        [Description("Messages.Category.Doctor")] Doctor,
        [Description("Messages.Category.Practitioner")] PRACTITIONER,
        ReportsAskForUpdate = 20,
        Message = 21,
        IsSenderContact = 22,
        ViewAndRespond = 23,
        Questionnaires = 24,
        PublicMessages,
        FromPatient,
        Notifications
    }

    /// <summary>System names of the category types.</summary>
    public enum MessageInboxCategoryTypeTypes
    {
        SystemGenericMessages = 1,
        Doctor,
        INFORMATION,
        PatientConversation = 20,
        PractitionerConversation = 21,
        ForMyInbox = 22,
        Nutritionist = 23,
        UserReceivesNewQuestionnaires = 24,
        Messages,
        Incoming
    }

    /// <summary>The inbox filters by state; Deleted selects the receiver's bin.</summary>
    public enum MessageInboxState
    {
        [Description("Messages.State.New")] New = 1,
        [Description("Messages.State.Read")] Read = 2,
        [Description("Messages.State.Deleted")] Deleted = 3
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
