// Stand-in for the host platform's customer service, over the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.Customers;

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Customer GetCustomerById(int customerId);
        IList<Customer> GetCustomersByIds(int[] customerIds);
        LegalSupervisor GetLegalSupervisorByRepresentedCustomerId(int customerId);
        IEnumerable<CustomerUploadedFile> GetDocumentByCustomer(int customerId, int? consultationId, bool includeGeneral, List<int> specialtyIds);
        Guid? GetMedicalReportDownloadGuidByConsultationId(int consultationId, int? customerId);
        IEnumerable<MedicalDocuments> GetMedicalDocumentsByConsultationId(int consultationId, bool onlyInternal, bool includeInternal, int? customerId);
        void InsertCustomerMedicalDocument(MedicalDocuments medicalDocument);
        void InsertCustomerFile(CustomerUploadedFile file);
        void InsertCustomerUploadedFileXMessageInbox(CustomerUploadedFileXMessageInbox link);
    }

    public class CustomerService : ICustomerService
    {
        public Customer GetCustomerById(int customerId) => HostData.Table<Customer>().FirstOrDefault(c => c.Id == customerId);

        public IList<Customer> GetCustomersByIds(int[] customerIds) =>
            HostData.Table<Customer>().Where(c => customerIds.Contains(c.Id)).ToList();

        public LegalSupervisor GetLegalSupervisorByRepresentedCustomerId(int customerId) =>
            HostData.Table<LegalSupervisor>().FirstOrDefault(s => s.RepresentedCustomerId == customerId);

        /// <summary>
        /// The files about the customer of the given specialties (and, with includeGeneral, those of no specialty),
        /// newest first.
        /// </summary>
        public IEnumerable<CustomerUploadedFile> GetDocumentByCustomer(int customerId, int? consultationId, bool includeGeneral, List<int> specialtyIds) =>
            HostData.Table<CustomerUploadedFile>()
                .Where(f => (f.ForCustomerId ?? f.CustomerId) == customerId)
                .Where(f => f.SpecialtyId == null ? includeGeneral : specialtyIds == null || specialtyIds.Contains(f.SpecialtyId.Value))
                .OrderByDescending(f => f.CreatedOnUtc).ToList();

        public Guid? GetMedicalReportDownloadGuidByConsultationId(int consultationId, int? customerId) =>
            HostData.Table<MedicalDocuments>()
                .Where(d => d.ConsultationId == consultationId && d.MedicalDocumentType == "MedicalReport" && (customerId == null || d.CustomerId == customerId))
                .OrderByDescending(d => d.CreatedOnUtc).FirstOrDefault()?.Download?.DownloadGuid;

        /// <summary>The consultation's documents (of the customer when given): internal letters only, or with/without them.</summary>
        public IEnumerable<MedicalDocuments> GetMedicalDocumentsByConsultationId(int consultationId, bool onlyInternal, bool includeInternal, int? customerId) =>
            HostData.Table<MedicalDocuments>()
                .Where(d => d.ConsultationId == consultationId && (customerId == null || d.CustomerId == customerId))
                .Where(d => onlyInternal ? d.ToSpecialistId != null : includeInternal || d.ToSpecialistId == null)
                .ToList();

        public void InsertCustomerMedicalDocument(MedicalDocuments medicalDocument) => HostData.Insert(medicalDocument);

        public void InsertCustomerFile(CustomerUploadedFile file) => HostData.Insert(file);

        public void InsertCustomerUploadedFileXMessageInbox(CustomerUploadedFileXMessageInbox link) => HostData.Insert(link);
    }
}
