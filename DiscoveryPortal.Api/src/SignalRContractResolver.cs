/*
 * Chooses JSON naming per type. Types from SignalR's own assembly keep their declared property
 * names, so its protocol messages stay intact. All other types get camel-case names, for example a
 * JobId property is written as jobId.
 */
using System;
using System.Reflection;

using Microsoft.AspNet.SignalR.Infrastructure;

using Newtonsoft.Json.Serialization;



namespace DiscoveryPortal.Api
{
	internal class SignalRContractResolver : IContractResolver
	{
		private readonly Assembly assembly;
		private readonly IContractResolver camelCaseContractResolver;
		private readonly IContractResolver defaultContractSerializer;

		public SignalRContractResolver()
		{
			defaultContractSerializer = new DefaultContractResolver();
			camelCaseContractResolver = new CamelCasePropertyNamesContractResolver();
			assembly = typeof(Connection).Assembly;
		}

		public JsonContract ResolveContract(Type type)
		{
			if (type.Assembly.Equals(assembly))
				return defaultContractSerializer.ResolveContract(type);

			return camelCaseContractResolver.ResolveContract(type);
		}
	}
}
