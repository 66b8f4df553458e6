// Stand-in for the host platform's customer service, over the in-memory store.
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Customer GetCustomerById(int customerId);
        IEnumerable<CustomerUploadedFileXMessageInbox> GetCustomerUploadedFileXMessageInboxByMessageInboxId(int messageInboxId);
        IEnumerable<ConsultationUploadedFileXMessageInbox> GetConsultationUploadedFileXMessageInboxByMessageInboxId(int messageInboxId);
        void InsertCustomerUploadedFileXMessageInbox(CustomerUploadedFileXMessageInbox customerUploadedFileXMessageInbox);
    }

    public class CustomerService : ICustomerService
    {
        public Customer GetCustomerById(int customerId) => HostData.Table<Customer>().FirstOrDefault(c => c.Id == customerId);

        public IEnumerable<CustomerUploadedFileXMessageInbox> GetCustomerUploadedFileXMessageInboxByMessageInboxId(int messageInboxId) =>
            HostData.Table<CustomerUploadedFileXMessageInbox>().Where(x => x.MessageInboxId == messageInboxId).ToList();

        public IEnumerable<ConsultationUploadedFileXMessageInbox> GetConsultationUploadedFileXMessageInboxByMessageInboxId(int messageInboxId) =>
            HostData.Table<ConsultationUploadedFileXMessageInbox>().Where(x => x.MessageInboxId == messageInboxId).ToList();

        public void InsertCustomerUploadedFileXMessageInbox(CustomerUploadedFileXMessageInbox customerUploadedFileXMessageInbox) =>
            HostData.Insert(customerUploadedFileXMessageInbox);
    }
}
