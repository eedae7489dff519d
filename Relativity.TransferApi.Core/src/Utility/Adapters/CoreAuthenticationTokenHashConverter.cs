/*
 * Turns an authentication failure or an HTTP response into an int hash of the token involved, so
 * callers can compare tokens without holding them. An AuthenticationException gives its stored
 * TokenHashCode, a response gives the hash of the Authorization header parameter of the request
 * that produced it, and null gives 0. Any other input, and any failure along the way, is logged as
 * a warning and also gives 0. Because of this, 0 means either "no input" or "could not read a
 * hash".
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Properties;
using Relativity.TransferApi.Interfaces.Exceptions.Authentication;
using Relativity.TransferApi.Interfaces.Utility.Adapters;
using Serilog;

namespace Relativity.TransferApi.Core.Utility.Adapters
{
    internal class CoreAuthenticationTokenHashConverter : IAuthenticationTokenHashConverter
    {
        private readonly ILogger _logger;

        public CoreAuthenticationTokenHashConverter(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The whole switch sits in the try, so the ArgumentException from the default case never
        /// leaves this method. It is logged, and 0 is returned like every other failure.
        /// </summary>
        public int Convert(object input)
        {
            try
            {
                switch (input)
                {
                    case AuthenticationException authEx:
                        return authEx.TokenHashCode;
                    
                    case HttpResponseMessage responseMessage:
                        // A missing RequestMessage, Authorization header or parameter throws
                        // NullReferenceException here. The catch below turns that into a warning
                        // and 0.
                        return responseMessage.RequestMessage.Headers.Authorization.Parameter.GetHashCode();
                    
                    case null:
                        return 0;

                    default:
                        throw new ArgumentException(Resources.InvalidParameterType, nameof(input));
                }
            }
            catch (Exception ex)
            {
                // The type name is logged, or "[NULL]" when input is null, so the warning shows
                // which kind of object could not be converted.
                _logger.ForContext(LoggerProperty.ConvertedType, input?.GetType().FullName ?? "[NULL]")
                    .Warning($"Failed to obtain authentication token hash code, reason: {ex.Message}");
            }

            return 0;
        }
    }
}
