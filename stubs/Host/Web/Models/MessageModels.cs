// Stand-in for the host platform's inbox view models.
using System;
using System.Collections.Generic;
using Nop.Web.Models.Customer;

namespace Nop.Web.Models.Message
{
    public class MessageInboxListModel
    {
        public MessageInboxListModel()
        {
            AvailableMessageInboxStates = new List<MessageInboxStateModel>();
            AvailableMessageInboxCategories = new List<MessageInboxCategoryModel>();
            AvailableMessageInboxCategoryTypes = new List<MessageInboxCategoryTypeModel>();
            AllMessagesUnfiltered = new List<MessageInboxModel>();
            BinMessagesUnfiltered = new List<MessageInboxModel>();
        }

        public IList<MessageInboxStateModel> AvailableMessageInboxStates { get; set; }
        public IList<MessageInboxCategoryModel> AvailableMessageInboxCategories { get; set; }
        public IList<MessageInboxCategoryTypeModel> AvailableMessageInboxCategoryTypes { get; set; }
        public IList<MessageInboxModel> AllMessagesUnfiltered { get; set; }
        public IList<MessageInboxModel> BinMessagesUnfiltered { get; set; }
    }

    public class MessageInboxStateModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int NrOfItems { get; set; }
    }

    public class MessageInboxCategoryModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string SystemName { get; set; }
        public int DisplayOrder { get; set; }
        public int NrOfItems { get; set; }
    }

    public class MessageInboxCategoryTypeModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int DisplayOrder { get; set; }
        public int NrOfItems { get; set; }
    }

    public class MessageInboxModel
    {
        public MessageInboxModel()
        {
            ReceivedFiles = new List<CustomerUploadedFileModel>();
            PreviousMessages = new List<PreviousMessage>();
        }

        public int Id { get; set; }
        public int FromUserId { get; set; }
        public string FromUserName { get; set; }
        public int ToUserId { get; set; }
        public string ToUserName { get; set; }
        public int CategoryId { get; set; }
        public string CategoryName { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string ShortBody { get; set; }
        public DateTime CreatedOn { get; set; }
        public bool ReadByReceiver { get; set; }
        public bool DeletedByCurrentCustomer { get; set; }
        public bool CustomerCanReply { get; set; }
        public bool CanBeDeleted { get; set; }
        public IList<CustomerUploadedFileModel> ReceivedFiles { get; set; }
        public IList<PreviousMessage> PreviousMessages { get; set; }
        public MessageNavigationEnum SelectedTab { get; set; }
        public int? RelatedToSharedPatientId { get; set; }
    }

    public class PreviousMessage
    {
        public PreviousMessage()
        {
            ReceivedFiles = new List<CustomerUploadedFileModel>();
        }

        public int Id { get; set; }
        public int FromUserId { get; set; }
        public string FromUserName { get; set; }
        public int ToUserId { get; set; }
        public string ToUserName { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string ShortBody { get; set; }
        public DateTime CreatedOn { get; set; }
        public IList<CustomerUploadedFileModel> ReceivedFiles { get; set; }
    }

    /// <summary>The tab a message is opened from; 0 is the inbox.</summary>
    public enum MessageNavigationEnum
    {
        Inbox,
        SearchMessage,
        SentTab
    }
}

namespace Nop.Web.Models.Customer
{
    public class CustomerUploadedFileModel
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public Guid? DownloadGuid { get; set; }
        public string Title { get; set; }
    }
}
