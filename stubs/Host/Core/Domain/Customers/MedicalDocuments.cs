// Stand-in for the host platform's legal supervisor of a represented customer, and the medical documents issued
// to a customer.
using System;
using Nop.Core.Domain.Media;

namespace Nop.Core.Domain.Customers
{
    public class LegalSupervisor : BaseEntity
    {
        public int RepresentedCustomerId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName => ((FirstName ?? "") + " " + (LastName ?? "")).Trim();
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>The supervisor's own customer account, if any.</summary>
        public int? CustomerId { get; set; }
        public Customer Customer { get; set; }
    }

    public class MedicalDocuments : BaseEntity
    {
        public string DocumentTitle { get; set; }
        public int DownloadId { get; set; }
        public Download Download { get; set; }
        public int? SpecialistId { get; set; }
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public int? ConsultationId { get; set; }
        public string MedicalDocumentType { get; set; }
        /// <summary>The practitioner an internal letter goes to.</summary>
        public int? ToSpecialistId { get; set; }
    }
}
