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

    /// <summary>
    /// Provides access to a block of import sets.  Use to access, create and selectively delete importsets from a system.
    /// </summary>
    /// <remarks>
    /// Callers must ensure:
    /// 1) items retrieved via by ID or lookup operations are local, not retained from a prior operation, and have been fetched since last
    ///    performing any operation if they are going to be used in other contexts
    /// 2) the timestamps of the prior refresh has not been missed (never refresh from a call to an internal refresh as transient values may be missing.)
    /// 
    /// The idiomatic structure is to:
    /// * call RefreshNeeded() on an internal importset manager backed by a timestamp that is persisted across multiple calls
    /// * call a fetch operation on a local context only, do not aquire a lock
    /// * call Update(importset) after relevant transactions occurr to ensure the list (timestamps) are properly updated
    /// 
    /// When importset manager is shared (Case objects)
    /// * be aware that developer side operations may pass at reset time between invocations of RefreshNeeded() and the completion of a session
    /// * Update() will not call RefreshNeeded() when changes are made using EDA side code to Import Sets.  RefreshNeeded() must be checked to ensure that
    ///   in situation like this new changes are propragated.
    /// </remarks>
    public interface IImportSetManager
    {
        /// <summary>
        /// Returns a collection of all importsets in the database.  This list is not continually updated outside of this instance
        /// and may need to be checked with if resources are shared across an EDA case object.
        /// </summary>
        IEnumerable<IImportSet> All();

        /// <summary>
        /// Returns a importset given the specified storage contextual unique identifier.
        /// </summary>
        IImportSet ById(int id);

        /// <summary>
        /// Obtains an <see cref="IImportSetBuilder"/> which can be used to create a new import set.
        /// </summary>
        IImportSetBuilder Create();

        /// <summary>
        /// Removes the specified <paramref name="importSetIds"/> from the database
        /// </summary>
        void Delete(IEnumerable<int> importSetIds);

        /// <summary>
        /// Indicates if new data is available.  If something has already been set before and after this check ensure that your persisted this value before and after to ensure
        /// that entities are properly refreshed.
        /// </summary>
        /// <param name="timestamp">The timestamp to check.</param>
        /// <returns></returns>
        bool RefreshNeeded(ref DateTime timestamp);
    }

}
