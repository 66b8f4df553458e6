// Stand-in for the host platform's application start: registers the areas and the home page route, builds the Autofac container (its
// services, settings, every controller, then the IDependencyRegistrars by Order), loads the store and signs in
// the customer that the "customer" cookie (or Web.config's DefaultCustomerId) names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using Autofac;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;

namespace Host
{
    public class HostApplication : HttpApplication
    {
        protected void Application_Start()
        {
            HostData.Load(System.IO.Path.Combine(HttpRuntime.BinDirectory, "data.json"));
            AreaRegistration.RegisterAllAreas();
            // The host's home page (its public site isn't here), so that a redirect to Home/Index outside the area has a URL: "/".
            System.Web.Routing.RouteTable.Routes.MapRoute("HomePage", "", new { controller = "Home", action = "Index" });

            var typeFinder = new AppDomainTypeFinder();
            var builder = new ContainerBuilder();
            var host = typeof(HostApplication).Assembly;
            builder.RegisterAssemblyTypes(host)
                .Where(t => t.Namespace != null && t.Namespace.StartsWith("Nop.") && t.GetInterfaces().Any(i => i.Namespace != null && i.Namespace.StartsWith("Nop.")))
                .AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<Nop.Web.Helpers.CommonHelper>().AsSelf().SingleInstance();
            builder.RegisterType<MemoryCacheManager>().As<ICacheManager>().Named<ICacheManager>("nop_cache_static").SingleInstance();
            foreach (var settings in host.GetTypes().Where(t => t.Namespace != null && t.Namespace.StartsWith("Nop.Core.Domain") && t.Name.EndsWith("Settings") && t.IsClass))
                builder.Register(c => HostData.LoadSettings(settings)).As(settings);
            foreach (var controller in typeFinder.FindClassesOfType<IController>())
                builder.RegisterType(controller);
            foreach (var registrar in typeFinder.FindClassesOfType<IDependencyRegistrar>().Select(t => (IDependencyRegistrar)Activator.CreateInstance(t)).OrderBy(r => r.Order))
                registrar.Register(builder, typeFinder, new NopConfig());
            DependencyResolver.SetResolver(new AutofacResolver(builder.Build()));
        }

        protected void Application_AuthenticateRequest()
        {
            var customer = DependencyResolver.Current.GetService<IWorkContext>().CurrentCustomer;
            if (customer.IsRegistered())
            {
                customer.LastActivityDateUtc = DateTime.UtcNow;
                Context.User = new GenericPrincipal(new GenericIdentity(customer.Username ?? customer.Id.ToString()), new[] { "Registered" });
            }
        }
    }

    public class AutofacResolver : IDependencyResolver
    {
        private readonly IContainer container;

        public AutofacResolver(IContainer container) => this.container = container;

        public object GetService(Type serviceType) => container.IsRegistered(serviceType) ? container.Resolve(serviceType) : null;

        public IEnumerable<object> GetServices(Type serviceType) =>
            ((IEnumerable<object>)container.Resolve(typeof(IEnumerable<>).MakeGenericType(serviceType))).ToList();
    }
}
