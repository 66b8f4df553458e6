// Stand-in for the host platform's files uploaded in a consultation, and their links to inbox messages.
using System;
using Nop.Core.Domain.Media;

namespace Nop.Core.Domain.Doctor
{
    public class ConsultationUploadedFile : BaseEntity
    {
        public int ConsultationId { get; set; }
        public int CustomerId { get; set; }
        public string Title { get; set; }
        public int? DownloadId { get; set; }
        public Download Download { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class ConsultationUploadedFileXMessageInbox : BaseEntity
    {
        public int ConsultationUploadedFileId { get; set; }
        public ConsultationUploadedFile ConsultationUploadedFile { get; set; }
        public int MessageInboxId { get; set; }
    }
}
