/*
 * Lets SignalR resolve from the application container before its built-in resolver. GetService
 * returns the container's instance, or SignalR's default when that is null or the container
 * throws. GetServices lists the container's instances followed by the defaults, or only the
 * defaults on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNet.SignalR;
using Microsoft.Extensions.DependencyInjection;



namespace DiscoveryPortal.Api
{
	internal class SignalRDependencyResolver : Microsoft.AspNet.SignalR.DefaultDependencyResolver
	{
		private readonly IServiceProvider provider;

		public SignalRDependencyResolver(IServiceProvider provider) =>
			this.provider = provider;

		public override object GetService(Type serviceType)
		{
			try
			{
				object service = provider.GetService(serviceType);
				return service ?? base.GetService(serviceType);
			}
			catch
			{
				return base.GetService(serviceType);
			}
		}

		public override IEnumerable<object> GetServices(Type serviceType)
		{
			try
			{
				return provider.GetServices(serviceType).Concat(base.GetServices(serviceType)).ToList();
			}
			catch
			{
				return base.GetServices(serviceType);
			}
		}
	}
}
