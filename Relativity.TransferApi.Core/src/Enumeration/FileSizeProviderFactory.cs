/*
 * Picks the file size provider for the running platform. Outside Windows it uses a provider backed
 * by the shared FileInfoProvider, and on Windows a native provider built from freshly created
 * native factories.
 */
using Relativity.TransferApi.Core.Enumeration.Native;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Serilog;

namespace Relativity.TransferApi.Core.Enumeration
{
	internal class FileSizeProviderFactory : IFileSizeProviderFactory
	{
		private readonly ICrossPlatform _crossPlatform;
		private readonly ILogger _logger;

		public FileSizeProviderFactory(ICrossPlatform crossPlatform, ILogger logger)
		{
			_crossPlatform = crossPlatform;
			_logger = logger;
		}

		/// <summary>
		/// Each call returns a new provider object.
		/// </summary>
		public IFileSizeProvider GetFileSizeProvider()
		{
			if (!_crossPlatform.IsWindows)
			{
				return new LinuxFileSizeProvider(FileInfoProvider.Instance, _logger);
			}

			return new WindowsNativeFileSizeProvider(NativeMethodsFactory.Create(), new NativeFileInfoFactory(),
				new NativeFindDataFactory(), _logger);
		}
	}
}
