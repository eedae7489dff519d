namespace DiscoveryPortal.LoadFile
{
    /// <summary>
    /// Represents a mapping between a .dat file field and a Review field.  The DatFieldName field
    /// is the name of the .dat header field that's being mapped to a Review field string (ReviewField).
    /// </summary>
    /// <param name="DatFieldName">The column name in the .dat file that is being mapped to a Review field.</param>
    /// <param name="ReviewField">The corresponding destination Review field information.</param>
    public sealed record DatToReviewFieldMapping(string DatFieldName, ReviewMappingField ReviewField);
}
