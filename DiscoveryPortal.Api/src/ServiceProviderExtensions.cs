/*
 * Registers each given type as transient, so every resolve builds a new controller instance, and
 * returns the same collection for chaining.
 */
using System;
using System.Collections.Generic;

using Microsoft.Extensions.DependencyInjection;



namespace DiscoveryPortal.Api
{
	public static class ServiceProviderExtensions
	{
		public static IServiceCollection AddControllersAsServices(this IServiceCollection services, IEnumerable<Type> controllerTypes)
		{
			foreach (var type in controllerTypes)
			{
				services.AddTransient(type);
			}

			return services;
		}
	}
}
