// Stand-in for the host platform's enum helper: the [Description] of an enum member (a resource key), else its name.
using System;
using System.ComponentModel;
using System.Linq;

namespace Nop.Core
{
    public static class EnumHelper
    {
        public static string GetDescription(this Enum value) =>
            value.GetType().GetField(value.ToString())?.GetCustomAttributes(typeof(DescriptionAttribute), false)
                .Cast<DescriptionAttribute>().FirstOrDefault()?.Description ?? value.ToString();
    }
}
