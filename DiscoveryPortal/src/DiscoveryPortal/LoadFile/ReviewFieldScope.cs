namespace DiscoveryPortal.LoadFile
{
    /// <summary>
    /// The scope of a Review field.
    /// </summary>
    public enum ReviewFieldScope
    {
        /// <summary>
        /// Unknown is -1 so it stays apart from the real scopes, which start at 0. It is also the
        /// default for ReviewMappingField.Scope.
        /// </summary>
        Unknown = -1,

        System = 0,

        Global = 1,

        Local = 2,
    }
}
