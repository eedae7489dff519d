/*
 * Sealed toggle whose Enabled state comes from the single bool constructor argument.
 */
using Relativity.TransferApi.Interfaces.Toggles;

namespace Relativity.TransferApi.Azure.Toggles
{
	public sealed class HttpRequestsTimeoutRetryFeature : FeatureToggle
	{
		public HttpRequestsTimeoutRetryFeature(bool enabled)
		{
			Enabled = enabled;
		}
	}
}
