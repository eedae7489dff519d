// Stand-in for the service proxy client's ServiceFactory (Relativity.Services.ServiceProxy): the
// settings name the platform's REST address and the credentials; CreateProxy<T> hands each
// contract to KeplerServiceFactory, so every call is a real JSON call to that address.
using System;

namespace Relativity.Services.ServiceProxy
{
	public class ServiceFactorySettings
	{
		public ServiceFactorySettings(Uri relativityRestUri, Credentials credentials)
		{
			RelativityRestUri = relativityRestUri;
			Credentials = credentials;
		}

		public Uri RelativityRestUri { get; }

		public Credentials Credentials { get; }
	}

	public class ServiceFactory
	{
		private readonly KeplerServiceFactory _factory;

		public ServiceFactory(ServiceFactorySettings settings)
		{
			Settings = settings;
			_factory = new KeplerServiceFactory(new KeplerServiceFactorySettings(
				settings.RelativityRestUri, settings.Credentials?.GetAuthenticationHeaderValue(), WireProtocolVersion.JSONv13));
		}

		public ServiceFactorySettings Settings { get; }

		public T CreateProxy<T>() where T : class, IDisposable
		{
			return _factory.GetClient<T>();
		}
	}
}
