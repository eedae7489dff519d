namespace DiscoveryPortal.Jobs.EsiaDesktop.Configuration
{
    /// <summary>
    /// Represents all information about how to create/manage control numbers in a Relativity Document Set.
    /// </summary>
    public sealed record ControlNumber
    {
        /// <summary>
        /// Gets the prefix to add to the control number e.g. "Custodian_*"
        /// </summary>
        public string? PreFix { get; init; }

        /// <summary>Gets the Length of the control number</summary>
        public int Length { get; init; }

        /// <summary>
        /// Gets the starting number that Control Number should be.
        /// </summary>
        public int StartingNumber { get; init; }

        /// <summary>Gets the character that seperates the control number from the custodian name.</summary>
        public char Separator { get; init; }

        /// <summary>Gets a value indicating whether the item count be appended to the control number?</summary>
        public bool IncludeItemsInControlNumber { get; init; }
    }
}
