namespace EdaIntegrationContract.Import
{
    using System;

    /// <summary>
    /// Represents an entity for a custodian.
    /// </summary>
    /// <remarks>
    /// Multiple import sets can reference the custodian entity.  When any route through the code wishes to refresh custodian state it can use the RefreshNeeded()
    /// method to test the timestamp collection.  LastUpdated will be recorded ensure that any changes left by the calling code are properly persisted and reflect.
    /// </remarks>
    public interface ICustodian : IEdaIntegrationUniqueEntity
    {
        /// <summary>
        /// The timestamp used with RefreshNeeded to detect that a cached custodian is stale.
        /// </summary>
        DateTime LastUpdated { get; }

        /// <summary>
        /// User-friendly Name of custodian
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Indicates the phone numbers that should be imported into EDA.
        /// This primarily applies to UFDR cases.  If this value is empty all phone numbers
        /// will be imported.
        /// </summary>
        string UfdrPhoneNumbers { get; set; }

        /// <summary>
        /// Compares custodians by value for this interface, and is separate from object.Equals.
        /// </summary>
        bool Equals(ICustodian other);
    }

    /// <summary>
    /// Contains the methods to access a custodian
    /// </summary>
    /// <remarks>
    /// Callers must ensure:
    /// 1) items retrieved via by ID or lookup operations are local, not retained from a prior operation, and have been refreshed since last
    ///    performing any operation if they are going to be used in other contexts
    /// 2) the timestamps of the prior refresh has not been misset (never refresh from a call to an internal refresh as transient values may be missing.)
    ///
    /// The idiomatic formulation is to:
    /// * call RefreshNeeded() on an internal custodian manager backed by a timestamp that is persisted across multiple calls
    /// * call a fetch operation on a local context only, do not aquire a lock
    /// * call Update(custodian) after relevant transactions occurr to ensure the list (timestamps) are properly updated
    ///
    /// When CustodianManager is shared (Case objects)
    /// * be aware that developer side operations may pass at reset time between invocations of RefreshNeeded() and the completion of a session
    /// * Update() will not call RefreshNeeded() when changes are made using EDA side code to Import Sets.
    ///   RefreshNeeded() must be called check this alternative manner of change.
    /// </remarks>
    public interface ICustodianManager
    {
        /// <summary>
        /// Returns a collection of all custodians in the current Bundle.  This list is not continually updated outside of this instance
        /// and may need to be checked with if resources are shared across an EDA case object.
        /// </summary>
        /// <returns>IEnumerable of IEdaCustodian</returns>
        global::System.Collections.Generic.IEnumerable<ICustodian> All();

        /// <summary>
        /// Returns a Custodian given the specified storage contextual unique identifier.
        /// </summary>
        ICustodian ById(int id);

        /// <summary>
        /// Returns a single custodian by the importsetId.
        /// </summary>
        /// <param name="importSetId">ImportSetID to return.</param>
        /// <returns></returns>
        System.Collections.Generic.IEnumerable<ICustodian> ByImportSet(int importSetId);

        /// <summary>
        /// Returns a Custodian given the specified user designated custodian name.
        /// </summary>
        ICustodian ByName(string custodianName);

        /// <summary>
        /// Creates a new custodian for the given Bundle (EDA Database). Creates the Custodian entity in database only, custodian must be added to an ImportSet in order to be used.
        /// </summary>
        ICustodian Create(String custodianName);

        /// <summary>
        /// Updates the properties of an existing custodian.
        /// </summary>
        /// <param name="custodian">Custodian to update (exception, must have id).</param>
        void Update(ICustodian custodian);

        /// <summary>
        /// Removes the specified custodian from the given Bundle. Removes only from Bundle - does not remove files from Cloud storage.
        /// </summary>
        void Delete(System.Collections.Generic.List<int> custodianIdsToDelete);

        /// <summary>
        /// Indicates if new data is available.  If something has already been set before and after this check ensure that your persisted this value before and after to ensure
        /// that entities are properly refreshed.
        /// </summary>
        /// <param name="previousTimestamp">The timestamp to check.</param>
        /// <returns></returns>
        bool RefreshNeeded(ref System.DateTime previousTimestamp);

        /// <summary>
        /// Checks a name before Create or rename. How it reports a bad name is left to the
        /// implementation.
        /// </summary>
        void ValidateCustodianName(string custodianName);
    }
}
