// Stand-in for the host platform's customer entity.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Nop.Core.Domain.Common;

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
        /// <summary>Role ids the customer holds beside Registered or Guests (1: Administrators).</summary>
        public int[] RoleIds { get; set; } = new int[0];
        public DateTime CreatedOnUtc { get; set; }
        public DateTime LastActivityDateUtc { get; set; }
    }

    public static class CustomerExtensions
    {
        public static bool IsRegistered(this Customer customer, bool onlyActiveCustomerRoles = true) => customer.Registered;

        /// <summary>The customer's generic attribute of that key (and store), converted to T; default(T) when unset.</summary>
        public static T GetAttribute<T>(this Customer customer, string key, int storeId = 0)
        {
            var value = Host.HostData.Table<GenericAttribute>()
                .FirstOrDefault(a => a.EntityId == customer.Id && a.KeyGroup == "Customer" && a.Key == key && a.StoreId == storeId)?.Value;
            if (string.IsNullOrEmpty(value)) return default(T);
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
        }

        /// <summary>The customer's role ids: Registered (3) or Guests (4), and those the store gives him.</summary>
        public static int[] GetCustomerRoleIds(this Customer customer, bool showHidden = false) =>
            customer.RoleIds.Concat(new[] { customer.Registered ? CustomerRoleIds.Registered : CustomerRoleIds.Guests }).ToArray();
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
        public const string Gender = "Gender";
        public const string Phone = "Phone";
        public const string LanguageId = "LanguageId";
        public const string SupervisedImpersonatedCustomerId = "SupervisedImpersonatedCustomerId";
    }
}
