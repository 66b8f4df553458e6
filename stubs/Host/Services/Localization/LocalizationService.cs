// Stand-in for the host platform's localization: resource strings of stubs/data.json (one language), and localized
// entity values (the entity's own value).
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
        /// <summary>The resource string; a missing key comes back as the key.</summary>
        public string GetResource(string resourceKey) => GetResource(resourceKey, 0);

        /// <summary>
        /// languageId and logIfNotFound are ignored here, whereas the host's service looks up that
        /// language and logs a missing key as a warning.
        /// </summary>
        public string GetResource(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false)
        {
            if (resourceKey != null && HostData.Resources.TryGetValue(resourceKey, out var value)) return value;
            return returnEmptyIfNotFound ? "" : !string.IsNullOrEmpty(defaultValue) ? defaultValue : resourceKey;
        }
    }

    public static class LocalizationExtensions
    {
        public static string GetLocalized<T>(this T entity, Expression<Func<T, string>> keySelector) => keySelector.Compile()(entity);

        public static string GetLocalized<T>(this T entity, Expression<Func<T, string>> keySelector, int languageId, bool returnDefaultValue = true) => keySelector.Compile()(entity);

        public static string GetLocalized<T>(this T entity, Expression<Func<T, string>> keySelector, int languageId, bool returnDefaultValue, bool ensureTwoPublishedLanguages) =>
            keySelector.Compile()(entity);
    }
}
