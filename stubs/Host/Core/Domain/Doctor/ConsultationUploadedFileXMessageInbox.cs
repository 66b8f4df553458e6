// Stand-in for the host platform's links between the files uploaded in a consultation and inbox messages.
namespace Nop.Core.Domain.Doctor
{
    public class ConsultationUploadedFileXMessageInbox : BaseEntity
    {
        public int ConsultationUploadedFileId { get; set; }
        public ConsultationUploadedFile ConsultationUploadedFile { get; set; }
        public int MessageInboxId { get; set; }
    }
}
