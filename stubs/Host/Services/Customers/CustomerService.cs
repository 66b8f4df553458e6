// Stand-in for the host platform's customer service, over the in-memory store.
using System.Linq;
using Host;
using Nop.Core.Domain.Customers;

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Customer GetCustomerById(int customerId);
    }

    public class CustomerService : ICustomerService
    {
        public Customer GetCustomerById(int customerId) => HostData.Table<Customer>().FirstOrDefault(c => c.Id == customerId);
    }
}
