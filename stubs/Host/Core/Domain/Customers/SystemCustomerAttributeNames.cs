// Stand-in for the host platform's names of the customers' generic attributes.
namespace Nop.Core.Domain.Customers
{
    public static class SystemCustomerAttributeNames
    {
        public const string LanguageId = "LanguageId";
    }
}
