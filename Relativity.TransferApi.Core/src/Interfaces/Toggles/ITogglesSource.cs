using Relativity.TransferApi.Interfaces.Toggles;
using Serilog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Relativity.TransferApi.Core.Interfaces.Toggles
{
	internal interface ITogglesSource
	{
		/// <summary>
		/// Every toggle this source holds, read all at once.
		/// </summary>
		IEnumerable<FeatureToggle> FeatureToggles { get; }
	}
}
