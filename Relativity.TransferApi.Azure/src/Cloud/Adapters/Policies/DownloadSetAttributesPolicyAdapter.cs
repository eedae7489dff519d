/*
 * Builds the attributes callback for downloads. Only the default attributes policy is applied
 * there; a custom policy is ignored, with a warning logged. Both items are converted by the
 * transfer-item converter before the default policy sees them.
 */
using System.Threading.Tasks;
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.Polices;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Interfaces.Policies;
using Serilog;
using Resources = Relativity.TransferApi.Azure.Properties.Resources;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.Policies
{
	/// <summary>
	/// Releases specific implementation in download flow
	/// </summary>
	internal class DownloadSetAttributesPolicyAdapter : ISetAttributesPolicyAdapter
	{
		private readonly ITransferItemConverter _transferItemConverter;
		private readonly ICustomAttributesPolicy _defaultAttributesPolicy;
		private readonly ILogger _logger;

		public DownloadSetAttributesPolicyAdapter(ITransferItemConverter transferItemConverter, ICustomAttributesPolicy defaultAttributesPolicy, ILogger logger)
		{
			_transferItemConverter = transferItemConverter;
			_defaultAttributesPolicy = defaultAttributesPolicy;
			_logger = logger;
		}

		public SetAttributesCallbackAsync AdaptPolicy(ICustomAttributesPolicy customPolicy)
		{
			// A null policy or NoCustomAttributesPolicy passes silently. Any other custom policy
			// logs one warning per AdaptPolicy call, not per file, and is then ignored.
			if (customPolicy is NoCustomAttributesPolicy || customPolicy == null) { } else
			{
				_logger.Warning(Resources.CustomAttributesPolicyIsNotSupportedInDownload);
			}

			// The returned callback always runs the default policy, whatever customPolicy was.
			return async (source, destination) =>
			{
				var adaptedSource = _transferItemConverter.Convert(source);
				var adaptedDestination = _transferItemConverter.Convert(destination);

				await _defaultAttributesPolicy.SetAttributesCallbackAsync(adaptedSource, adaptedDestination).ConfigureAwait(false);
			};
		}
	}
}
