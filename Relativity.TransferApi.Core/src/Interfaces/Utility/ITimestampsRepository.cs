using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Utility;
using System;

namespace Relativity.TransferApi.Core.Interfaces.Utility
{
	internal interface ITimestampsRepository
	{
		/// <summary>
		/// Register first, before reading StartTime. Likewise, call RegisterEndTime before reading
		/// EndTime.
		/// </summary>
		void RegisterStartTime();
		DateTime StartTime { get; }
		DateTime EndTime { get; }
		void RegisterEndTime();
	}
}
