// Stand-in for the host platform's generic attribute service: a customer's named values, over the in-memory store.
using System;
using System.ComponentModel;
using System.Linq;
using Host;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;

namespace Nop.Services.Common
{
    public interface IGenericAttributeService
    {
        void SaveAttribute<TPropType>(Customer entity, string key, TPropType value, int storeId = 0);
    }

    public class GenericAttributeService : IGenericAttributeService
    {
        /// <summary>Stores the value as invariant text; an empty value removes the attribute.</summary>
        public void SaveAttribute<TPropType>(Customer entity, string key, TPropType value, int storeId = 0)
        {
            var text = value == null ? "" : TypeDescriptor.GetConverter(typeof(TPropType)).ConvertToInvariantString(value);
            var attribute = HostData.Table<GenericAttribute>().FirstOrDefault(a => a.EntityId == entity.Id && a.KeyGroup == "Customer" && a.Key == key && a.StoreId == storeId);
            if (string.IsNullOrEmpty(text))
            {
                if (attribute != null) HostData.Delete(attribute);
            }
            else if (attribute != null)
                attribute.Value = text;
            else
                HostData.Insert(new GenericAttribute { EntityId = entity.Id, KeyGroup = "Customer", Key = key, Value = text, StoreId = storeId });
        }
    }
}
