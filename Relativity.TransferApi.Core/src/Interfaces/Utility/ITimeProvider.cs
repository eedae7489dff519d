using System;

namespace Relativity.TransferApi.Core.Interfaces.Utility
{
	/// <summary>
	/// The clock, behind an interface so time can be fixed in tests.
	/// </summary>
	internal interface ITimeProvider
	{
		DateTime UtcNow { get; }

		DateTime LocalNow { get; }
	}
}
