/*
 * Keeps each case's custom fields as one record in a machine data store, keyed by the case id's
 * string inside a shared collection key. Create and UpdateCustomField both pass their fields to
 * UpdateFields. UpdateFields reads the case record and either merges the fields into it by Id or,
 * if no record exists yet, stores a new one. The read methods load the whole record and return
 * either a new list or a single matching field. Every public method writes a debug log of its
 * elapsed time in a finally block, so the timing is logged even when an exception propagates.
 */
using System.Collections.Generic;

namespace DiscoveryPortal.Infrastructure.Ixvaro;

using DiscoveryPortal.Infrastructure.Store;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Fields;
using VELMELIA.Logging;
using System;
using System.Diagnostics;
using System.Linq;

internal class IxvaroCustomFieldRepository
{
    public IxvaroCustomFieldRepository(IMachineDataStore dataStore)
    {
        this.dataStore = dataStore;
    }

    public IReadOnlyCollection<IxvaroCustomField> Create(IxvaroCaseId ixvaroCaseId, IEnumerable<IxvaroCustomField> customFields)
    {
        Stopwatch stopwatch = Stopwatch.StartNew();
        try
        {
            List<IxvaroCustomField> all = customFields
                .Select(f => {
                    // Copies each input with a with-expression so the new Id is set on the
                    // copy and the caller's instances keep their Ids.
                    // Every field gets a new Guid-based Id, so any Id supplied by the caller is
                    // ignored and a repeated call adds duplicates rather than replacing.
                    return f with { Id = (IxvaroFieldId)Guid.NewGuid().ToString() };
                })
                .ToList();
            UpdateFields(ixvaroCaseId, all);
            return all;
        }
        finally
        {
            Log.Debug($"{nameof(IxvaroCustomFieldRepository)}.{nameof(Create)}() completed for IXVARO case ID '{ixvaroCaseId}' in {stopwatch.ElapsedMilliseconds}ms.");
        }
    }

    public IReadOnlyCollection<IxvaroCustomField> GetAllCustomFields(IxvaroCaseId ixvaroCaseId)
    {
        Stopwatch stopwatch = Stopwatch.StartNew();
        try
        {
            IDataStoreKey key = CollectionKey.WithKey(ixvaroCaseId.ToString());
            IxvaroCaseCustomFields? all = dataStore.Read<IxvaroCaseCustomFields>(key);
            if (all == null)
            {
                // A case with no stored record gives an empty list rather than null, unlike
                // GetCustomField.
                return Enumerable.Empty<IxvaroCustomField>().ToList();
            }
            return all.Fields.ToList();
        }
        finally
        {
            Log.Debug($"{nameof(IxvaroCustomFieldRepository)}.{nameof(GetAllCustomFields)}() completed for IXVARO case ID '{ixvaroCaseId}' in {stopwatch.ElapsedMilliseconds}ms.");
        }
    }

    public IxvaroCustomField? GetCustomField(IxvaroCaseId ixvaroCaseId, IxvaroFieldId ixvaroCustomFieldDefinitionId)
    {
        Stopwatch stopwatch = Stopwatch.StartNew();
        try
        {
            IDataStoreKey key = CollectionKey.WithKey(ixvaroCaseId.ToString());
            IxvaroCaseCustomFields? all = dataStore.Read<IxvaroCaseCustomFields>(key);
            // Null means either that the case has no record or that no field carries that Id; if
            // several fields match, the first one wins.
            return all?.Fields.FirstOrDefault(f => f.Id == ixvaroCustomFieldDefinitionId);
        }
        finally
        {
            Log.Debug($"{nameof(IxvaroCustomFieldRepository)}.{nameof(GetCustomField)}() completed for IXVARO case ID '{ixvaroCaseId}' and IXVARO custom field ID '{ixvaroCustomFieldDefinitionId}' in {stopwatch.ElapsedMilliseconds}ms.");
        }
    }

    internal IxvaroCustomField UpdateCustomField(IxvaroCaseId ixvaroCaseId, IxvaroCustomField field)
    {
        Stopwatch stopwatch = Stopwatch.StartNew();
        try
        {
            UpdateFields(ixvaroCaseId, new List<IxvaroCustomField> { field });
            // Returns a shallow copy rather than the instance that was handed to UpdateFields.
            return field with {};
        }
        finally
        {
            Log.Debug($"{nameof(IxvaroCustomFieldRepository)}.{nameof(UpdateCustomField)}() completed for IXVARO case ID '{ixvaroCaseId}' in {stopwatch.ElapsedMilliseconds}ms.");
        }
    }

    private void UpdateFields(IxvaroCaseId ixvaroCaseId, List<IxvaroCustomField> ixvaroCustomFieldDefinitions)
    {
        IDataStoreKey key = CollectionKey.WithKey(ixvaroCaseId.ToString());
        IxvaroCaseCustomFields? all = dataStore.Read<IxvaroCaseCustomFields>(key);
        if (all != null)
        {
            // The lambda receives the stored record and returns its replacement, so nothing
            // changes until the store applies the returned value.
            dataStore.Update<IxvaroCaseCustomFields>(key, record =>
            {
                // ToDictionary throws if the stored record already holds two fields with the same
                // Id. For example, stored A and B merged with incoming B' and C yields A, B' and
                // C.
                IDictionary<IxvaroFieldId, IxvaroCustomField> fields = record.Fields.ToDictionary(f => f.Id, f => f);
                ixvaroCustomFieldDefinitions.ForEach(f =>
                {
                    fields[f.Id] = f;
                });

                // The with-expression keeps IxvaroCaseId and replaces only Fields.
                return record with
                {
                    Fields = fields.Values.ToList()
                };
            });
        }
        else
        {
            // On this first-write path the incoming list is stored as a new list, and duplicate
            // Ids in it are not collapsed as they are on the update path.
            IxvaroCaseCustomFields newRecord = new IxvaroCaseCustomFields
            {
                Fields = ixvaroCustomFieldDefinitions.ToList(),
                IxvaroCaseId = ixvaroCaseId
            };
            dataStore.Store(key, newRecord);
        }
    }

    private readonly IDataStore dataStore;
    /// <summary>
    /// All cases share this collection key, and each read and write narrows it with the case id
    /// string.
    /// </summary>
    private static readonly IDataStoreKey CollectionKey = GenericKey.InCollection("ixvaroCustomFields");
    /// <summary>
    /// This is the persisted shape: a single record per case that holds all of that case's fields.
    /// </summary>
    private sealed record IxvaroCaseCustomFields
    {
        public IReadOnlyCollection<IxvaroCustomField> Fields { get; init; }
        public IxvaroCaseId IxvaroCaseId { get; init; }
    }
}
