using DiscoveryPortal.Domain.Relativity;

namespace DiscoveryPortal.Jobs.IxvaroToRelativity
{
    /// <summary>
    /// A transformer configuration for a Ixvaro-to-Relativity chain; being a record, instances compare
    /// by value, so two with the same flag and parent field are equal.
    /// </summary>
    internal record IxvaroToRelativityTransformerConfiguration
    {
        /// <summary>
        /// Gets a value indicating whether or not the current transformer configuration is the parent 
        /// transformer in a chain.
        /// </summary>
        public bool IsMappingParent { get; init; }

        /// <summary>
        /// Gets an optional value representing the current Relativity Parent field.
        /// </summary>
        public RelativityField RelativityParentField { get; init; }
    }
}
