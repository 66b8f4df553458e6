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
    }

    public class MemoryCacheManager : ICacheManager
    {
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
