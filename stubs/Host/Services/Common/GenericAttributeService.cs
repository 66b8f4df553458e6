// Stand-in for the host platform's generic attributes (key/value pairs attached to an entity), over the in-memory store.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Host;
using Nop.Core;
using Nop.Core.Domain.Common;

namespace Nop.Services.Common
{
    public interface IGenericAttributeService
    {
    }

    public class GenericAttributeService : IGenericAttributeService
    {
    }

    public static class GenericAttributeExtensions
    {
        /// <summary>The entity's attribute of that key (for that store, else for every store) converted to T; default when missing.</summary>
        public static T GetAttribute<T>(this BaseEntity entity, string key, int storeId = 0)
        {
            var keyGroup = entity.GetType().Name;
            var attribute = HostData.Table<GenericAttribute>()
                .Where(a => a.EntityId == entity.Id && a.KeyGroup == keyGroup && a.Key == key && (a.StoreId == storeId || a.StoreId == 0))
                .OrderByDescending(a => a.StoreId).FirstOrDefault();
            if (attribute == null || string.IsNullOrEmpty(attribute.Value))
                return default(T);
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.InvariantCulture, attribute.Value);
        }
    }
}
