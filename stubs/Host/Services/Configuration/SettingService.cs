// Stand-in for the host platform's setting service: the settings of stubs/data.json by key.
using Host;

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        T GetSettingByKey<T>(string key, T defaultValue = default(T));
    }

    public class SettingService : ISettingService
    {
        public T GetSettingByKey<T>(string key, T defaultValue = default(T)) =>
            HostData.Settings.TryGetValue(key, out var value) ? value.ToObject<T>() : defaultValue;
    }
}
