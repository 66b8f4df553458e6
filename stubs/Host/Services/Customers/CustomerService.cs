// Stand-in for the host platform's customer service, over the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Media;

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Customer GetCustomerById(int customerId);
        Customer GetCustomerByGuid(Guid customerGuid);
        Customer GetCustomerByEmail(string email);
        LegalSupervisor GetLegalSupervisorByRepresentedCustomerId(int customerId);
        IEnumerable<CustomerUploadedFile> GetDocumentByCustomer(int customerId, int? downloadId, bool sharedOnly, List<int> topicIds);
        IEnumerable<MedicalDocuments> GetMedicalDocumentsByConsultationId(int consultationId, bool flag1, bool flag2, int? customerId = null);
        Guid? GetMedicalReportDownloadGuidByConsultationId(int consultationId, int? customerId);
        void InsertCustomerMedicalDocument(MedicalDocuments document);
        ICollection<string> GetCustomersFilesAcceptedExtensions(bool flag);
        IList<Customer> GetCustomersByIds(int[] customerIds);
        void InsertCustomerFile(CustomerUploadedFile file);
        IEnumerable<CustomerUploadedFileXMessageInbox> GetCustomerUploadedFileXMessageInboxByMessageInboxId(int messageInboxId);
        IEnumerable<ConsultationUploadedFileXMessageInbox> GetConsultationUploadedFileXMessageInboxByMessageInboxId(int messageInboxId);
        void InsertCustomerUploadedFileXMessageInbox(CustomerUploadedFileXMessageInbox customerUploadedFileXMessageInbox);
        IEnumerable<Customer> GetAllCustomersByName(string term);
        void InsertConsultationUploadedFileXMessageInbox(ConsultationUploadedFileXMessageInbox link);
    }

    public class CustomerService : ICustomerService
    {
        public Customer GetCustomerById(int customerId) => HostData.Table<Customer>().FirstOrDefault(c => c.Id == customerId);

        public Customer GetCustomerByGuid(Guid customerGuid) => HostData.Table<Customer>().FirstOrDefault(c => c.CustomerGuid == customerGuid);

        /// <summary>
        /// A null email here matches a customer whose Email is also null. nopCommerce's own
        /// customer service returns null at once for a null or blank email.
        /// </summary>
        public Customer GetCustomerByEmail(string email) =>
            HostData.Table<Customer>().FirstOrDefault(c => string.Equals(c.Email, email, StringComparison.OrdinalIgnoreCase));

        public LegalSupervisor GetLegalSupervisorByRepresentedCustomerId(int customerId) =>
            HostData.Table<LegalSupervisor>().FirstOrDefault(s => s.RepresentedCustomerId == customerId);

        /// <summary>The customer's documents (only the shared ones when asked), of the given topics.</summary>
        public IEnumerable<CustomerUploadedFile> GetDocumentByCustomer(int customerId, int? downloadId, bool sharedOnly, List<int> topicIds) =>
            HostData.Table<CustomerUploadedFile>().Where(d => d.CustomerId == customerId && (downloadId == null || d.DownloadId == downloadId)
                && (!sharedOnly || d.Shared) && (topicIds == null || d.OnlineNutritionistTopicId == null || topicIds.Contains(d.OnlineNutritionistTopicId.Value))).ToList();

        public IEnumerable<MedicalDocuments> GetMedicalDocumentsByConsultationId(int consultationId, bool flag1, bool flag2, int? customerId = null) =>
            HostData.Table<MedicalDocuments>().Where(d => d.ConsultationId == consultationId && (customerId == null || d.CustomerId == customerId)).ToList();

        public Guid? GetMedicalReportDownloadGuidByConsultationId(int consultationId, int? customerId) =>
            HostData.Table<MedicalDocuments>().LastOrDefault(d => d.ConsultationId == consultationId && (customerId == null || d.CustomerId == customerId) && d.MedicalDocumentType == "MedicalReport")?.Download?.DownloadGuid;

        public void InsertCustomerMedicalDocument(MedicalDocuments document) => HostData.Insert(document);

        /// <summary>The accepted extensions (".pdf"…) of the "CustomerFiles.AcceptedExtensions" setting.</summary>
        public ICollection<string> GetCustomersFilesAcceptedExtensions(bool flag) =>
            HostData.Settings.TryGetValue("CustomerFiles.AcceptedExtensions", out var value) ? value.ToObject<List<string>>() : new List<string>();

        /// <summary>
        /// Here customers come back in store order, and a null array throws once the table holds a
        /// customer. nopCommerce's own service returns an empty list for a null or empty array, and
        /// it orders the customers as their ids are given.
        /// </summary>
        public IList<Customer> GetCustomersByIds(int[] customerIds) =>
            HostData.Table<Customer>().Where(c => customerIds.Contains(c.Id)).ToList();

        public void InsertCustomerFile(CustomerUploadedFile file) => HostData.Insert(file);

        public IEnumerable<CustomerUploadedFileXMessageInbox> GetCustomerUploadedFileXMessageInboxByMessageInboxId(int messageInboxId) =>
            HostData.Table<CustomerUploadedFileXMessageInbox>().Where(x => x.MessageInboxId == messageInboxId).ToList();

        public IEnumerable<ConsultationUploadedFileXMessageInbox> GetConsultationUploadedFileXMessageInboxByMessageInboxId(int messageInboxId) =>
            HostData.Table<ConsultationUploadedFileXMessageInbox>().Where(x => x.MessageInboxId == messageInboxId).ToList();

        public void InsertCustomerUploadedFileXMessageInbox(CustomerUploadedFileXMessageInbox customerUploadedFileXMessageInbox) =>
            HostData.Insert(customerUploadedFileXMessageInbox);

        public IEnumerable<Customer> GetAllCustomersByName(string term) =>
            HostData.Table<Customer>().Where(c => c.Registered && c.FullName.IndexOf(term ?? "", StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(c => c.FullName).ToList();

        public void InsertConsultationUploadedFileXMessageInbox(ConsultationUploadedFileXMessageInbox link) => HostData.Insert(link);
    }
}
