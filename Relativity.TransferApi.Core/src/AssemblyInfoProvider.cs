using System;
using System.Diagnostics;
using System.IO.Abstractions;
using System.Reflection;
using System.Threading;
using Relativity.TransferApi.Core.Interfaces.Utility;

namespace Relativity.TransferApi.Core
{
	internal abstract class AssemblyInfoProvider : IAssemblyInfoProvider
	{
		private readonly Lazy<string> _clientName = new Lazy<string>(GetClientNameSafely, LazyThreadSafetyMode.ExecutionAndPublication);
		private readonly Lazy<string> _providerAssemblyName;
		private readonly Lazy<Version> _version;
		protected AssemblyInfoProvider()
		{
			// These two are created in the constructor because their factories are instance
			// methods, which a field initializer cannot reference; the client name uses a static
			// method, so it can stay inline.
			_version = new Lazy<Version>(GetVersionSafely, LazyThreadSafetyMode.ExecutionAndPublication);
			_providerAssemblyName = new Lazy<string>(GetProviderAssemblyName, LazyThreadSafetyMode.ExecutionAndPublication);
		}
#pragma warning disable S4500 // used to give more information to the user of this class
		public string ProviderAssemblyName => _providerAssemblyName.Value;

		public Version Version => _version.Value;

		public string ClientName => _clientName.Value;
#pragma warning restore S4500

		private static string GetClientNameSafely()
		{
			return HandleError(GetClientName, () => string.Empty);
		}
        private static string GetClientName() => Assembly.GetEntryAssembly()?.GetName().Name ?? string.Empty;


        private Version GetVersionSafely()
		{
			return HandleError(GetVersion, () => new Version(0, 0, 0, 0));
		}

		private Version GetVersion()
		{
			// GetType() is the runtime subclass, so the version is read from the subclass's
			// assembly file; a missing FileVersion makes the Version constructor throw, which
			// GetVersionSafely turns into 0.0.0.0.
			string assemblyLocation = GetType().Assembly.Location;

			if (string.IsNullOrEmpty(assemblyLocation))
			{
				return new Version(0, 0, 0, 0);
			}

			return new Version(FileVersionInfo.GetVersionInfo(assemblyLocation).FileVersion);
		}

		private string GetProviderAssemblyName()
		{
			return HandleError(() => GetAssemblyName().Name, () => string.Empty);
		}

		protected abstract AssemblyName GetAssemblyName();

		private static T HandleError<T>(Func<T> func, Func<T> getFallbackValue)
		{
			try
			{
				return func.Invoke();
			}
			catch (Exception)
			{
				return getFallbackValue.Invoke();
			}
		}
	}
}
