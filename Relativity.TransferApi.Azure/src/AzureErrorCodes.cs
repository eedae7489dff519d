/*
 * Groups storage service error-code strings: three single codes as constants and two arrays of
 * codes grouped as SAS-related and authentication-related.
 */
namespace Relativity.TransferApi.Azure
{
    internal static class AzureErrorCodes
    {
        public const string OPERATION_NOT_SUPPORTED = "OperationNotAllowedInCurrentState";
        public const string QUOTA_EXCEEDED_ERROR_CODE = "ShareSizeLimitReached";
        public const string BLOB_NOT_FOUND = "BlobNotFound";

        /// <summary>
        /// Gets destination SAS related codes.
        /// </summary>
        public static readonly string[] SAS_ERROR_CODES =
        {
            // Storage (blob): Storage start up code
            "AuthorizationSourceIPMismatch",
            "AuthorizationProtocolMismatch",
            "AuthorizationPermissionMismatch",
            "AuthorizationServiceMismatch",
            "AuthorizationResourceTypeMismatch",
            "AuthorizationFailure",
            "AuthenticationFailed",
            "FeatureVersionMismatch",

            // Storage (blob): Core upload code
            "QueryParameterSddInvalid",
            "QueryParameterSasMandatory"
        };
        
        /// <summary>
        /// Because this is a static readonly array and not a constant, callers could still change
        /// its elements.
        /// </summary>
        public static readonly string[] AUTHENTICATION_ERROR_CODES =
        {
            "NoAuthenticationInformation",
            "InvalidAuthenticationInfo",
            "AuthenticationFailed",
            "PublicAccessNotPermitted",
            "AuthorizationPermissionMismatch"
        };
    }
}
