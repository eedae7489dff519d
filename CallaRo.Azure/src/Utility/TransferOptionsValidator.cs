/*
 * Checks transfer option objects before use. Every overload requires a non-null options object
 * that has a retry policy definition. The upload-directory, download-directory and
 * throughput-check upload overloads also require an exclusion policy, while the file overloads do
 * not.
 */
using CallaRo.Core.Extensions;
using CallaRo.Interfaces.Options;

namespace CallaRo.Azure.Utility
{
    internal class TransferOptionsValidator
    {
        public static void Validate(UploadDirectoryOptions options)
        {
            ValidateInternal(options);
            options.RequireNonNullMember(x => x.ExclusionPolicy);
        }

        public static void Validate(DownloadDirectoryOptions options)
        {
            ValidateInternal(options);
            options.RequireNonNullMember(x => x.ExclusionPolicy);
        }

        public static void Validate(UploadFileOptions options)
        {
            ValidateInternal(options);
        }

        public static void Validate(DownloadFileOptions options)
        {
            ValidateInternal(options);
        }

        public static void Validate(ThroughputCheckUploadDirectoryOptions options)
        {
            ValidateInternal(options);
            options.RequireNonNullMember(x => x.ExclusionPolicy);
        }

        /// <summary>
        /// All overloads share this method, with each option type passed in as OptionsBase.
        /// </summary>
        private static void ValidateInternal(OptionsBase optionsBase)
        {
            optionsBase.RequireNonNull(nameof(optionsBase));
            optionsBase.RequireNonNullMember(x => x.TransferRetryPolicyDefinition);
        }
    }
}
