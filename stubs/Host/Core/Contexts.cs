// Stand-in for the host platform's work and store contexts and web helper (host not in the repository).
using System.Linq;
using System.Web;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;

namespace Nop.Core
{
    public interface IWorkContext
    {
        Customer CurrentCustomer { get; }
        Customer OriginalCustomerIfImpersonated { get; }
        Language WorkingLanguage { get; }
        Currency WorkingCurrency { get; }
    }

    public interface IStoreContext
    {
        Store CurrentStore { get; }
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

        /// <summary>No impersonation in the stand-in.</summary>
        public Customer OriginalCustomerIfImpersonated => null;

        /// <summary>The customer's language attribute, else the first language of the store.</summary>
        public Language WorkingLanguage
        {
            get
            {
                var languages = Host.HostData.Table<Language>();
                var id = CurrentCustomer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, Host.HostData.Table<Store>().First().Id);
                return languages.FirstOrDefault(l => l.Id == id) ?? languages.FirstOrDefault() ?? new Language();
            }
        }

        public Currency WorkingCurrency => Host.HostData.Table<Currency>().FirstOrDefault() ?? new Currency();
    }

    public class WebStoreContext : IStoreContext
    {
        public Store CurrentStore => Host.HostData.Table<Store>().First();
    }

    public interface IWebHelper
    {
        string GetStoreLocation(bool? useSsl = null);
    }

    public class WebHelper : IWebHelper
    {
        /// <summary>The site's root URL with a trailing slash.</summary>
        public string GetStoreLocation(bool? useSsl = null)
        {
            var request = HttpContext.Current?.Request;
            return request == null ? "/" : request.Url.GetLeftPart(System.UriPartial.Authority) + request.ApplicationPath.TrimEnd('/') + "/";
        }
    }
}
