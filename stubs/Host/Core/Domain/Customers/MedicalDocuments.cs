// Stand-in for the host platform's customer documents: medical documents issued to a patient, files a customer
// uploaded, the link of a file to an inbox message, and the legal supervisor of a represented patient.
using System;
using Nop.Core.Domain.Media;

namespace Nop.Core.Domain.Customers
{
    public class MedicalDocuments : BaseEntity
    {
        public string DocumentTitle { get; set; }
        public int DownloadId { get; set; }
        public Download Download { get; set; }
        /// <summary>The practitioner who issued it.</summary>
        public int SpecialistId { get; set; }
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public int? ConsultationId { get; set; }
        /// <summary>A MedicalDocumentTypeName member's name.</summary>
        public string MedicalDocumentType { get; set; }
        /// <summary>The practitioner an internal letter goes to.</summary>
        public int? ToSpecialistId { get; set; }
    }

    public class CustomerUploadedFile : BaseEntity
    {
        public int DownloadId { get; set; }
        public Download Download { get; set; }
        public string Title { get; set; }
        /// <summary>The customer who uploaded it.</summary>
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        /// <summary>The patient the file is about (the uploader when null).</summary>
        public int? ForCustomerId { get; set; }
        /// <summary>The specialty (practitioner topic) it belongs to; null for a general document.</summary>
        public int? SpecialtyId { get; set; }
        public bool Shared { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class CustomerUploadedFileXMessageInbox : BaseEntity
    {
        public int CustomerUploadedFileId { get; set; }
        public int MessageInboxId { get; set; }
    }

    public class LegalSupervisor : BaseEntity
    {
        public int RepresentedCustomerId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
    }
}
