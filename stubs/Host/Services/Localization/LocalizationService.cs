// Stand-in for the host platform's localization: the "Resources" of stubs/data.json (one language); a missing key comes back as the key.
using Host;

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        string GetResource(string resourceKey);
        string GetResource(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false);
    }

    public class LocalizationService : ILocalizationService
    {
        public string GetResource(string resourceKey) => GetResource(resourceKey, 0);

        public string GetResource(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false)
        {
            if (resourceKey != null && HostData.Resources.TryGetValue(resourceKey, out var value))
                return value;
            return !string.IsNullOrEmpty(defaultValue) ? defaultValue : returnEmptyIfNotFound ? "" : resourceKey;
        }
    }
}
