/*
 * Configures the OWIN pipeline. It allows cross-origin calls from any origin, adds Web API with
 * attribute routes plus an api/{controller}/{id} route, maps SignalR, and plugs the shared service
 * provider into Web API. Services.ServiceProvider must already be built when the host starts.
 */
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Http.Dependencies;

using DiscoveryPortal.Api.Controllers;
using DiscoveryPortal.Api.Infrastructure;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Owin.Cors;
using Microsoft.Owin.Hosting;

using Newtonsoft.Json.Serialization;

using Owin;




namespace DiscoveryPortal.Api
{
	public class Startup
	{
		public void Configuration(IAppBuilder appBuilder)
		{
			appBuilder.UseCors(CorsOptions.AllowAll);

			var httpConfig = new HttpConfiguration();
			httpConfig.MapHttpAttributeRoutes();

			httpConfig.Routes.MapHttpRoute(
				name: "DefaultApi",
				routeTemplate: "api/{controller}/{id}",
				defaults: new { id = RouteParameter.Optional }
			);

			appBuilder.UseWebApi(httpConfig);

			var serviceProvider = Services.ServiceProvider;

			appBuilder.MapSignalR();

			var resolver = new DefaultDependencyResolver(serviceProvider);

			httpConfig.DependencyResolver = resolver;

			// Setting property name serialization to camel case
			httpConfig.Formatters.Clear();
			// Because the list was cleared, this is the only formatter, so XML is no longer
			// offered and every response is JSON.
			var formatter = new JsonMediaTypeFormatter();
			formatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
			httpConfig.Formatters.Add(formatter);

			httpConfig.Filters.Add(new PortalExceptionAttribute());
			httpConfig.Filters.Add(new ControllerLogAttribute());

			// Finalizes the configuration after routes, resolver, formatters and filters have all
			// been set.
			httpConfig.EnsureInitialized();
		}
	}
}
