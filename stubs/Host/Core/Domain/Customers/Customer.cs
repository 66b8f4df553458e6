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
        public DateTime LastActivityDateUtc { get; set; }
    }

    public static class CustomerExtensions
    {
        public static bool IsRegistered(this Customer customer, bool onlyActiveCustomerRoles = true) => customer.Registered;

        /// <summary>The customer's role ids: Registered (3) or Guests (4).</summary>
        public static int[] GetCustomerRoleIds(this Customer customer, bool showHidden = false) =>
            new[] { customer.Registered ? CustomerRoleIds.Registered : CustomerRoleIds.Guests };
    }

    public static class CustomerRoleIds
    {
        public const int Registered = 3;
        public const int Guests = 4;
    }

    /// <summary>Keys of the customer's generic attributes.</summary>
    public static class SystemCustomerAttributeNames
    {
        public const string DateOfBirth = "DateOfBirth";
        public const string LanguageId = "LanguageId";
    }

    public static class CustomerConstants
    {
        /// <summary>Characters a file title may not hold, separated by spaces.</summary>
        public const string FileTitleForbiddenCharacters = "\\ / : * ? \" < > |";
    }
}

namespace Nop.Core.Domain.Customers
{
    /// <summary>A customer who acts for another one (e.g. a parent for a child).</summary>
    public class CustomerLegalSupervisor : BaseEntity
    {
        public int RepresentedCustomerId { get; set; }
        public int SupervisorCustomerId { get; set; }
        public Customer SupervisorCustomer { get; set; }
    }
}
