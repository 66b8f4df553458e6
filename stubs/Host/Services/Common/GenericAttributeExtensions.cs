// Stand-in for the host platform's generic attribute reading: a customer's attributes from the store.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Host;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;

namespace Nop.Services.Common
{
    public static class GenericAttributeExtensions
    {
        /// <summary>The customer's attribute of that key (for the store, else for every store), converted to T.</summary>
        public static T GetAttribute<T>(this Customer customer, string key, int storeId = 0)
        {
            var attributes = HostData.Table<GenericAttribute>().Where(a => a.KeyGroup == nameof(Customer) && a.EntityId == customer.Id && a.Key == key).ToList();
            var attribute = attributes.FirstOrDefault(a => a.StoreId == storeId) ?? attributes.FirstOrDefault(a => a.StoreId == 0);
            if (string.IsNullOrEmpty(attribute?.Value)) return default(T);
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)TypeDescriptor.GetConverter(type).ConvertFromInvariantString(attribute.Value);
        }
    }

    public static class ConsultationExtensions
    {
        public static DateTime? GetAppointmentDateAndHour(this Consultation consultation) => CommonHelper.GetAppointmentDateAndHour(consultation);
    }
}
