// Stand-in for the host platform's cache, configuration and registrar types (host not in the repository).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;

namespace Nop.Core.Caching
{
    public interface ICacheManager
    {
        T Get<T>(string key, Func<T> acquire);
        T Get<T>(string key, int cacheTimeMinutes, Func<T> acquire);
    }

    /// <summary>Values kept in memory per key until they expire (60 minutes unless said otherwise).</summary>
    public class MemoryCacheManager : ICacheManager
    {
        private readonly Dictionary<string, Tuple<DateTime, object>> entries = new Dictionary<string, Tuple<DateTime, object>>();

        public T Get<T>(string key, Func<T> acquire) => Get(key, 60, acquire);

        /// <summary>
        /// One lock covers all keys and stays held while acquire runs, so a slow acquire holds up
        /// callers asking for any other key. The nopCommerce cache extension calls acquire without
        /// a lock.
        /// </summary>
        public T Get<T>(string key, int cacheTimeMinutes, Func<T> acquire)
        {
            lock (entries)
            {
                if (entries.TryGetValue(key, out var entry) && entry.Item1 > DateTime.UtcNow)
                    return (T)entry.Item2;
                var value = acquire();
                entries[key] = Tuple.Create(DateTime.UtcNow.AddMinutes(cacheTimeMinutes), (object)value);
                return value;
            }
        }
    }
}

namespace Nop.Core.Configuration
{
    public class NopConfig
    {
    }
}

namespace Nop.Core.Infrastructure
{
    public interface ITypeFinder
    {
        IEnumerable<Type> FindClassesOfType<T>();
    }

    public static class Executor
    {
        /// <summary>Runs the call and hands back its result.</summary>
        public static T Execute<T>(Func<T> call) => call();
    }

    public class AppDomainTypeFinder : ITypeFinder
    {
        public IEnumerable<Type> FindClassesOfType<T>() => System.Web.Compilation.BuildManager.GetReferencedAssemblies().Cast<Assembly>()
            .Where(a => !a.GlobalAssemblyCache && !a.GetName().Name.StartsWith("System."))
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
            .Where(t => typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);
    }
}

namespace Nop.Core.Infrastructure.DependencyManagement
{
    public interface IDependencyRegistrar
    {
        void Register(ContainerBuilder builder, ITypeFinder typeFinder, NopConfig config);
        int Order { get; }
    }
}
