/*
 * Registers two controllers with Autofac so that each one's ICacheManager constructor parameter is
 * resolved from the cache manager registered under the name nop_cache_static.
 */
using Autofac;
using Autofac.Core;
using Doctor.Controllers;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using System.Web;

namespace Nop.Admin.Infrastructure
{
    public class DependencyRegistrar : IDependencyRegistrar
    {
        public virtual void Register(ContainerBuilder builder, ITypeFinder typeFinder, NopConfig config)
        {
            builder.RegisterType<HomeDoctorController>().WithParameter(ResolvedParameter.ForNamed<Nop.Core.Caching.ICacheManager>("nop_cache_static"));
            //PatientsController
            builder.RegisterType<PatientsController>().WithParameter(ResolvedParameter.ForNamed<Nop.Core.Caching.ICacheManager>("nop_cache_static"));
        }

        public int Order
        {
            // A fixed value of 2 that sets this registrar's place among other IDependencyRegistrar
            // implementations.
            get { return 2; }
        }
    }
}
