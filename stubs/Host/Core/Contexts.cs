// Stand-in for the host platform's work and store contexts and web helper (host not in the repository).
using System.Linq;
using System.Web;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;

namespace Nop.Core
{
    public interface IWorkContext
    {
        Customer CurrentCustomer { get; }
    }

    public interface IStoreContext
    {
        Store CurrentStore { get; }
    }

    public interface IWebHelper
    {
    }

    /// <summary>The signed-in customer: the one the "customer" cookie names, else Web.config's DefaultCustomerId.</summary>
    public class WebWorkContext : IWorkContext
    {
        public Customer CurrentCustomer
        {
            get
            {
                var cookie = HttpContext.Current?.Request.Cookies["customer"]?.Value;
                var id = int.TryParse(cookie, out var fromCookie) ? fromCookie : int.Parse(System.Configuration.ConfigurationManager.AppSettings["DefaultCustomerId"]);
                return Host.HostData.Table<Customer>().FirstOrDefault(c => c.Id == id) ?? new Customer();
            }
        }
    }

    public class WebStoreContext : IStoreContext
    {
        public Store CurrentStore => Host.HostData.Table<Store>().First();
    }

    public class WebHelper : IWebHelper
    {
    }
}
