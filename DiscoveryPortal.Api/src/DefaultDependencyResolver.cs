/*
 * Adapts a Microsoft.Extensions service provider to Web API's dependency resolver. BeginScope
 * returns a child resolver that owns a new service scope and disposes it along with itself. The
 * root resolver holds no scope, so disposing it does nothing.
 */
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



		private IServiceScope scope;

		public IDependencyScope BeginScope()
		{
			var newScope = ServiceProvider.CreateScope();
			return new DefaultDependencyResolver(newScope.ServiceProvider) { scope = newScope };
		}

		public void Dispose() => scope?.Dispose();

		public object GetService(Type serviceType) => ServiceProvider.GetService(serviceType);

		public IEnumerable<object> GetServices(Type serviceType) => ServiceProvider.GetServices(serviceType);
	}
}
