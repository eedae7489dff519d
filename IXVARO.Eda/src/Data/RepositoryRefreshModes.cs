namespace IXVARO.Eda.Data
{
    /// <summary>
    /// Refresh modes supported by most code first implementations
    /// </summary>
    public enum RepositoryRefreshModes
    {
        /// <summary>
        /// The entity's current value are left as it is.
        /// </summary>
        /// <remarks>
        /// Maps onto the following header's refresh type in EF6: <see cref="System.Data.Entity.Core.Objects.RefreshMode.ClientWins"/>
        /// </remarks>
        KeepCurrentValues,

        /// <summary>
        /// The changes made to the entity are kept and the database values that are changed are updated to their latest values.
        /// </summary>
        /// <remarks>
        /// Maps onto the following header's refresh type in EF6: <see cref="System.Data.Entity.Core.Objects.RefreshMode.StoreWins"/>
        /// </remarks>
        KeepChanges,

        /// <summary>
        /// The property values in the object context are overwritten by the actual database values.
        /// </summary>
        /// <remarks>
        /// Maps onto the following header's refresh type in EF6: <see cref="System.Data.Entity.Core.Objects.RefreshMode.StoreWins"/>
        /// </remarks>
        OverwriteCurrentValues,
    }
}
