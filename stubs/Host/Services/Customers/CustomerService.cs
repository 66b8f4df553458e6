// Stand-in for the host platform's customer service, over the in-memory store.
using System;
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
        IEnumerable<Customer> GetAllCustomersByName(string term);
        Customer GetLegalSupervisorByRepresentedCustomerId(int representedCustomerId);
        void InsertConsultationUploadedFileXMessageInbox(ConsultationUploadedFileXMessageInbox link);
    }

    public class CustomerService : ICustomerService
    {
        public Customer GetCustomerById(int customerId) => HostData.Table<Customer>().FirstOrDefault(c => c.Id == customerId);

        public IEnumerable<Customer> GetAllCustomersByName(string term) =>
            HostData.Table<Customer>().Where(c => c.Registered && c.FullName.IndexOf(term ?? "", StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(c => c.FullName).ToList();

        public Customer GetLegalSupervisorByRepresentedCustomerId(int representedCustomerId) =>
            HostData.Table<CustomerLegalSupervisor>().FirstOrDefault(s => s.RepresentedCustomerId == representedCustomerId)?.SupervisorCustomer;

        public void InsertConsultationUploadedFileXMessageInbox(ConsultationUploadedFileXMessageInbox link) => HostData.Insert(link);
    }
}
