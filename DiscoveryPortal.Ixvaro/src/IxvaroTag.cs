namespace DiscoveryPortal.Ixvaro
{
    /// <summary>
    /// Provides a record that represents a IXVARO Pre-Discovery Tag.
    /// </summary>
    [System.Serializable]
    public sealed record IxvaroTag
    {
        /// <summary>
        /// Gets or initializes the count filtered.
        /// </summary>
        public int CountFiltered { get; init; }

        /// <summary>
        /// Gets or initializes the user representation of the description.
        /// </summary>
        public string Description { get; init; }

        /// <summary>
        /// Gets or initializes the count of families in the case for this tag.
        /// </summary>
        public int FamilyCount { get; init; }

        /// <summary>
        /// Gets or initializes the IXVARO tag unique ID.
        /// </summary>
        public IxvaroTagId Id { get; init; }

        /// <summary>
        /// Gets or initializes the user representation of the name.
        /// </summary>
        public string Name { get; init; }

        /// <summary>
        /// Gets or initializes the size.
        /// </summary>
        public long Size { get; init; }
    }
}
