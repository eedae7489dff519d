using System;
using System.Collections.Generic;

using System.Web.Http.Dependencies;

using Microsoft.Extensions.DependencyInjection;



namespace DiscoveryPortal.Api
{
	public class DefaultDependencyResolver : IDependencyResolver
	{
		protected IServiceProvider ServiceProvider { get; set; }



		public DefaultDependencyResolver(IServiceProvider serviceProvider) => ServiceProvider = serviceProvider;



		public IDependencyScope BeginScope() => new DefaultDependencyResolver(ServiceProvider.CreateScope().ServiceProvider);

		public void Dispose() { }

		public object GetService(Type serviceType) => ServiceProvider.GetService(serviceType);

		public IEnumerable<object> GetServices(Type serviceType) => ServiceProvider.GetServices(serviceType);
	}
}
