/*
 * Bridges the transfer library's exclusion-policy interface to the program's own one. Each source
 * item reference that the library hands over is rewrapped as a FileReference built from its
 * absolute path and system properties, and the decision is delegated to the wrapped policy.
 */
using System.Threading.Tasks;
using CallaRo.Interfaces.Options.Policies;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Policies;

namespace CallaRo.Azure.Utility.Adapters
{
    internal class FilePathExclusionPolicyAdapter : Relativity.TransferApi.Interfaces.Policies.IFileExclusionPolicy
    {
        private readonly CallaRo.Interfaces.Options.Policies.IFileExclusionPolicy _internalPolicy;

        public FilePathExclusionPolicyAdapter(CallaRo.Interfaces.Options.Policies.IFileExclusionPolicy internalPolicy)
        {
            _internalPolicy = internalPolicy;
        }

        public Task<bool> ShouldExcludeAsync(IReadOnlyReference sourceItemReference)
        {
            var fileReference = Adapt(sourceItemReference);
            // The wrapped policy's task is returned directly without awaiting, so its result and
            // any fault pass through unchanged.
            return _internalPolicy.ShouldExcludeAsync(fileReference);
        }

       private static IFileReference Adapt(IReadOnlyReference sourceItemReference)
        {
            return new FileReference(sourceItemReference.AbsolutePath, sourceItemReference.SystemProperties);
        }
    }
}
