// Stand-in for the host platform's files a customer uploaded, and their links to inbox messages.
using System;
using Nop.Core.Domain.Media;

namespace Nop.Core.Domain.Customers
{
    public class CustomerUploadedFile : BaseEntity
    {
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        public string Title { get; set; }
        public int? DownloadId { get; set; }
        public Download Download { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public bool Shared { get; set; }
        /// <summary>Topic (speciality) the file belongs to.</summary>
        public int? OnlineNutritionistTopicId { get; set; }
    }

    public class CustomerUploadedFileXMessageInbox : BaseEntity
    {
        public int CustomerUploadedFileId { get; set; }
        public CustomerUploadedFile CustomerUploadedFile { get; set; }
        public int MessageInboxId { get; set; }
    }
}
