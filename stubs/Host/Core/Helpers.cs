// Stand-in for the host platform's common helpers (host not in the repository).
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Nop.Core
{
    public static class CommonHelper
    {
        /// <summary>The text without its accents ("Mié" gives "Mie"); null stays null.</summary>
        public static string RemoveDiacritics(string text)
        {
            if (text == null) return null;
            var chars = text.Normalize(NormalizationForm.FormD).Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark);
            return new string(chars.ToArray()).Normalize(NormalizationForm.FormC);
        }
    }

    public static class EnumExtensions
    {
        /// <summary>The member's [Description] text, else its name.</summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault();
            return attribute?.Description ?? value.ToString();
        }
    }
}
