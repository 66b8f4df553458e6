// Stand-in for the host platform's localization: resource strings of stubs/data.json (the site has one language),
// and localized entity properties (their stored value).
using System;
using System.Linq.Expressions;
using Host;
using Nop.Core;

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        string GetResource(string resourceKey);
        string GetResource(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false);
    }

    public class LocalizationService : ILocalizationService
    {
        /// <summary>The string of that key; the key itself when there is none.</summary>
        public string GetResource(string resourceKey) => GetResource(resourceKey, 0);

        public string GetResource(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false)
        {
            if (resourceKey != null && HostData.Resources.TryGetValue(resourceKey, out var value)) return value;
            if (!string.IsNullOrEmpty(defaultValue)) return defaultValue;
            return returnEmptyIfNotFound ? "" : resourceKey;
        }
    }

    public static class LocalizationExtensions
    {
        public static string GetLocalized<T>(this T entity, Expression<Func<T, string>> keySelector) where T : BaseEntity =>
            entity.GetLocalized(keySelector, 0);

        public static string GetLocalized<T>(this T entity, Expression<Func<T, string>> keySelector, int languageId, bool returnDefaultValue = true) where T : BaseEntity =>
            keySelector.Compile()(entity);
    }
}
