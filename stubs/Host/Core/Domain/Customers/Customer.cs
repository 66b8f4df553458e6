// Stand-in for the host platform's customer entity.
using System;

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
        public Guid CustomerGuid { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName => ((FirstName ?? "") + " " + (LastName ?? "")).Trim();
        public bool Active { get; set; }
        /// <summary>In the Registered role (a guest is not).</summary>
        public bool Registered { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public static class CustomerExtensions
    {
        public static bool IsRegistered(this Customer customer, bool onlyActiveCustomerRoles = true) => customer.Registered;
    }

    /// <summary>Keys of the customer's generic attributes (see Nop.Core.Domain.Common.GenericAttribute).</summary>
    public static class SystemCustomerAttributeNames
    {
        public const string DateOfBirth = "DateOfBirth";
        public const string Gender = "Gender";
        public const string Phone = "Phone";
        public const string LanguageId = "LanguageId";
    }
}
