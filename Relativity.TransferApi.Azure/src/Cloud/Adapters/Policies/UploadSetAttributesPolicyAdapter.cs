/*
 * Builds the attributes callback for uploads. For each file it converts source and destination,
 * then applies the custom policy followed by the default policy. A failure in either step is
 * logged with both paths marked as sensitive data and rethrown as FailedToSetAttributeException,
 * with a message naming which step failed. The logger, converter and default policy are set once
 * and shared by every callback made by this adapter.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.Polices;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Exceptions;
using Relativity.TransferApi.Interfaces.Policies;
using Serilog;
using Resources = Relativity.TransferApi.Azure.Properties.Resources;



namespace Relativity.TransferApi.Azure.Cloud.Adapters.Policies
{
    /// <summary>
    /// Adapts attribute assignment policy in upload flow
    /// </summary>
    internal class UploadSetAttributesPolicyAdapter : ISetAttributesPolicyAdapter
    {
        private readonly ITransferItemConverter _transferItemConverter;
        private readonly ICustomAttributesPolicy _defaultAttributesPolicy;
        private readonly ILogger _logger;

        internal UploadSetAttributesPolicyAdapter(ITransferItemConverter transferItemConverter, ICustomAttributesPolicy defaultAttributesPolicy, ILogger logger)
        {
            _transferItemConverter = transferItemConverter;
            _defaultAttributesPolicy = defaultAttributesPolicy;
            _logger = logger;
        }

        public SetAttributesCallbackAsync AdaptPolicy(ICustomAttributesPolicy customPolicy)
        {
            // The custom policy is captured per AdaptPolicy call, and the default policy is shared
            // by every callback.
            return async (source, destination) =>
                {
                    var adaptedSource = _transferItemConverter.Convert(source);
                    var adaptedDestination = _transferItemConverter.Convert(destination);

                    // The custom step runs first. If it throws, the default attributes are not
                    // applied for that file.
                    await SetCustomAttributesAsync(customPolicy, adaptedSource, adaptedDestination).ConfigureAwait(false);
                    // Since the default step runs last, it writes after the custom policy on the
                    // same destination.
                    await SetDefaultAttributesAsync(adaptedSource, adaptedDestination).ConfigureAwait(false);
                };
        }

        private async Task SetDefaultAttributesAsync(IReadOnlyReference adaptedSource, IReadWriteReference adaptedDestination)
        {
            try
            {
                await _defaultAttributesPolicy.SetAttributesCallbackAsync(adaptedSource, adaptedDestination).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                LogError(e, adaptedSource, adaptedDestination, Resources.FailedToSetDefaultAttributes);
                // The original exception is kept as inner, and the message tells the default step
                // apart from the custom one.
                throw new FailedToSetAttributeException(Resources.FailedToSetDefaultAttributes, e);
            }
        }

        private async Task SetCustomAttributesAsync(ICustomAttributesPolicy customPolicy, IReadOnlyReference adaptedSource, IReadWriteReference adaptedDestination)
        {
            try
            {
                // A null customPolicy throws here, inside the try, so it is reported as a
                // custom-attribute failure.
                await customPolicy.SetAttributesCallbackAsync(adaptedSource, adaptedDestination).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                LogError(e, adaptedSource, adaptedDestination, Resources.FailedToSetCustomAttributes);
                throw new FailedToSetAttributeException(Resources.FailedToSetCustomAttributes, e);
            }
        }

        private void LogError(Exception e, IReadOnlyReference adaptedSource, IReadWriteReference adaptedDestination, string message)
        {
            // Both paths go through WithSensitiveData rather than plain context properties.
            _logger
                .WithSensitiveData(LoggerProperty.Source, adaptedSource.AbsolutePath)
                .WithSensitiveData(LoggerProperty.Destination, adaptedDestination.AbsolutePath)
                .Error(e, message);
        }
    }
}
