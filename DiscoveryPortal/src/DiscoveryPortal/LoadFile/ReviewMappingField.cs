namespace DiscoveryPortal.LoadFile
{
    /// <summary>
    /// Represents a Review field with properties that correspond to attributes of the IDocument repository object.
    /// </summary>
    public sealed record ReviewMappingField
    {
        /// <summary>
        /// Gets or sets the display name of the property (e.g. "All Text").
        /// </summary>
        public string? DisplayName { get; init; }

        /// <summary>
        /// Gets or sets the programmatic name of the property (e.g. "AllText").
        /// </summary>
        public string? FieldName { get; init; }

        /// <summary>
        /// Gets or sets the data type of the property (e.g. bit, char, nchar, date, nvarchar, timespan, varbinary, varchar).
        /// </summary>
        public string? FormatType { get; init; }

        /// <summary>
        /// Gets or sets a value indicating whether this is a custom field versus an intrinsic field.
        /// </summary>
        public bool IsCustomField { get; init; }

        /// <summary>
        /// Gets or sets the scope of fields to fetch. The default value is -1, or unknown.
        /// </summary>
        public ReviewFieldScope Scope { get; init; } = ReviewFieldScope.Unknown;
    }
}
