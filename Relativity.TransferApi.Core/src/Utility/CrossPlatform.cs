/*
 * A process-wide singleton, reached through Instance, that reports which operating system and
 * runtime the code runs on. Each answer is computed by RuntimeInformation on first use and cached
 * in a static Lazy, so it stays fixed for the life of the process.
 */
using System;
using System.Runtime.InteropServices;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Properties;

namespace Relativity.TransferApi.Core.Utility
{
	/// <summary>
	///  <inheritdoc cref="ICrossPlatform"/>
	/// </summary>
	internal class CrossPlatform : ICrossPlatform
	{
		private static readonly Lazy<CrossPlatform> _INSTANCE = new Lazy<CrossPlatform>(() => new CrossPlatform());
		private static readonly Lazy<bool> _IS_WINDOWS = new Lazy<bool>(() => RuntimeInformation.IsOSPlatform(OSPlatform.Windows));
		private static readonly Lazy<bool> _IS_LINUX = new Lazy<bool>(() => RuntimeInformation.IsOSPlatform(OSPlatform.Linux));
		private static readonly Lazy<bool> _IS_MAC = new Lazy<bool>(() => RuntimeInformation.IsOSPlatform(OSPlatform.OSX));
		private static readonly Lazy<string> _DESCRIPTION = new Lazy<string>(() => RuntimeInformation.FrameworkDescription);

		private CrossPlatform()
		{
		}

		public static CrossPlatform Instance => _INSTANCE.Value;

		/// <inheritdoc cref="ICrossPlatform.IsWindows"/>
		public bool IsWindows => _IS_WINDOWS.Value;
		
		/// <inheritdoc cref="ICrossPlatform.IsLinux"/>
		public bool IsLinux => _IS_LINUX.Value;

		/// <inheritdoc cref="ICrossPlatform.IsMac"/>
		public bool IsMac => _IS_MAC.Value;

		/// <inheritdoc cref="ICrossPlatform.GetOSPlatform"/>
		public OSPlatform GetOSPlatform()
		{
			// The checks run in a fixed order: Windows, then Linux, then macOS. An unrecognized
			// system gets a platform created from the Unknown resource string rather than an
			// exception.
			if (IsWindows)
			{
				return OSPlatform.Windows;
			}

			if (IsLinux)
			{
				return OSPlatform.Linux;
			}

			if (IsMac)
			{
				return OSPlatform.OSX;
			}

			return OSPlatform.Create(Resources.Unknown);
		}

        /// <inheritdoc cref="ICrossPlatform.IsRunningOnNetFramework"/>
        public bool? IsRunningOnNetFramework()
		{
			// Returns null when the runtime gives no description; otherwise the result is true
			// only when the description begins with ".NET Framework", so a ".NET Core" or ".NET 6"
			// description gives false.
			if (string.IsNullOrEmpty(_DESCRIPTION.Value))
			{
				return null;
			}

			return _DESCRIPTION.Value.StartsWith(".NET Framework");
		}
	}
}
