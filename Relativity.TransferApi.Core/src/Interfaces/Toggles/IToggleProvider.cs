using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Toggles;
using Relativity.TransferApi.Interfaces.Toggles;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Relativity.TransferApi.Core.Interfaces.Toggles
{
	internal interface IToggleProvider
	{
		/// <summary>
		/// T names the toggle by type; UpdateToggle takes an instance instead.
		/// </summary>
		bool IsEnabled<T>() where T: FeatureToggle;
		void UpdateToggle(FeatureToggle featureToggle);
	}
}
