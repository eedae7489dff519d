namespace EdaIntegrationContract.Import
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// <para>
    /// Represents an entity for an import set.  Import sets reference custodian and source entities.  It is the primary
    /// container for all information resulting from an EDA import process.
    /// </para>
    /// <para>
    /// Multiple import sets can reference the importset entity.  When any route through the code wishes to refresh importset state it can use the RefreshNeeded()
    /// method to test the timestamp collection.  LastUpdated will be recorded ensure that any changes left by the calling code are properly persisted and reflect.
    /// </para>
    /// </summary>
    public interface IImportSet : IEdaIntegrationUniqueEntity
    {
        /// <summary>
        /// The date the import  set was created.
        /// </summary>
        DateTime? Created { get; }

        /// <summary>
        /// The unique storage contextual id for the importset
        /// </summary>
        new int Id { get; }

        /// <summary>
        /// The user display text for the importset
        /// </summary>
        string Label { get; }
    }

    // The import set manager is declared in IImportSetManager.cs (the shape ImportSetManager implements).

}
