// Stand-in for the host platform's generic attributes read from an entity, over the in-memory store.
using System;
using System.ComponentModel;
using System.Linq;
using Host;
using Nop.Core;
using Nop.Core.Domain.Common;

namespace Nop.Services.Common
{
    public static class GenericAttributeExtensions
    {
        /// <summary>The value kept for the entity under the key in the store, converted; default when none.</summary>
        public static TProp GetAttribute<TProp>(this BaseEntity entity, string key, int storeId = 0)
        {
            var attribute = HostData.Table<GenericAttribute>().FirstOrDefault(a => a.EntityId == entity.Id && a.KeyGroup == entity.GetType().Name
                && a.Key.Equals(key, StringComparison.OrdinalIgnoreCase) && a.StoreId == storeId);
            return attribute == null ? default(TProp) : (TProp)TypeDescriptor.GetConverter(typeof(TProp)).ConvertFromInvariantString(attribute.Value);
        }
    }
}
