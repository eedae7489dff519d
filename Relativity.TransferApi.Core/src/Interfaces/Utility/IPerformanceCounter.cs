using System;

namespace Relativity.TransferApi.Core.Interfaces.Utility
{
	/// <summary>
	/// A system performance counter that is read at intervals.
	/// </summary>
	internal interface IPerformanceCounter : IDisposable
	{
		string Name { get; }

		/// <summary>
		/// The counter exists on this machine (its category, counter and instance).
		/// </summary>
		bool IsAvailableOnSystem { get; }

		/// <summary>
		/// The counter can still be read (its instance, e.g. a process, still exists).
		/// </summary>
		bool IsActive { get; }

		float NextValue();
	}
}
