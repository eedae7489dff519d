using System;
using Relativity.TransferApi.Core.Interfaces.Utility;

namespace Relativity.TransferApi.Core.Utility
{
	/// <summary>
	/// The system clock.
	/// </summary>
	internal sealed class TapiTimeProvider : ITimeProvider
	{
		/// <summary>
		/// One shared instance; the private constructor keeps any other from being made.
		/// </summary>
		public static ITimeProvider Instance { get; } = new TapiTimeProvider();

		private TapiTimeProvider()
		{
		}

		public DateTime UtcNow => DateTime.UtcNow;

		public DateTime LocalNow => DateTime.Now;
	}
}
