namespace IXVARO.Eda.Models.CaseModels.Metadata;

using VELMELIA.Logging;
using IXVARO.Dps.Hashing;
using IXVARO.Eda.Filters;
using IXVARO.EdaData.Emails;
using IXVARO.EdaRepository.CaseRepos.Metadata;
using IXVARO.FileIdentification;

/// <summary>
/// This class is provides buffered support for processing email hashes on a batch
/// of email items.  Processing in batches results in a considerable performance improvement.
/// </summary>
internal sealed class EmailHashBatchModel : IEmailHashBatchModel
{
    /// <summary>
    /// Flush threshold for queued email hashes; SetDedupHashForItem writes them out once this many
    /// are pending.
    /// </summary>
    private const int BatchSize = 1000;
    /// <summary>
    /// Keyed by inventory id; each list is in the same order as HashableColumnList, one string per
    /// hashable column.
    /// </summary>
    private readonly Dictionary<int, IList<string>> BatchHashData;
    private readonly IEdaCase EdaCase;
    private readonly int EmailHashConfigurationVersion;
    private readonly int EmailHashingVersion;
    private readonly IEmailRepository EmailRepo;
    private readonly IList<EmailHashMemberValue> HashableColumnList;
    private readonly IEmailHashHistoryBatchModel HashHistoryAdder;
    private readonly IStringListHashProvider HashProvider;
    private readonly Dictionary<int, HashToAdd> ItemsToBeHashed;

    internal EmailHashBatchModel(
        IEmailRepository emailRepository,
        IEmailHashHistoryBatchModel hashHistoryAdder,
        IEdaCase edaCase)
    {
        this.EmailRepo = emailRepository;
        this.HashHistoryAdder = hashHistoryAdder;
        this.EdaCase = edaCase;
        this.HashProvider = new StringListHashProvider { Algos = HashAlgorithms.Md5 | HashAlgorithms.Sha1 };
        this.EmailHashConfigurationVersion = edaCase.Properties.EmailHashConfigurationVersion;
        this.EmailHashingVersion = edaCase.Properties.EmailHashingVersion;
        this.ItemsToBeHashed = new Dictionary<int, HashToAdd>();
        // The sort order here fixes the order of values fed to the hash, so changing it changes
        // every email hash.
        this.HashableColumnList = edaCase.CaseEmailHashConfigurationModel.GetEmailHashMemberValuesInSortOrder();
        this.BatchHashData = new Dictionary<int, IList<string>>();
    }

    /// <summary>
    /// Gets or sets the processing session id.
    /// </summary>
    public int ProcessingSessionId { get; set; } = -1;

    /// <summary>
    /// This method is used to load data for a batch of data to be hash.
    /// </summary>
    /// <param name="batch">The batch of hash items.</param>
    public void BatchLoadData(IEnumerable<HashItem> batch)
    {
        // Throws for an unknown EmailHashingVersion, so a case with an unsupported version fails
        // before any data is read.
        Func<object, string> fieldResolver = this.GetFieldModifier();

        // Ids are sorted so that row N of the repository result can be paired with
        // inventoryIds[N]; this relies on the repository returning rows in ascending id order.
        IList<int> inventoryIds = batch.Select(item => item.Id).OrderBy(x => x).ToList();

        IList<IList<string>> hashableData =
            this.EmailRepo.GetDataForHashing(inventoryIds, this.HashableColumnList, fieldResolver);

        // Only as many rows as returned are paired. Dictionary.Add throws if an id is already
        // loaded, so callers must load only ids not yet in BatchHashData.
        for (int index = 0; index < hashableData.Count; index++)
        {
            int inventoryId = inventoryIds[index];
            IList<string> data = hashableData[index];
            this.BatchHashData.Add(inventoryId, data);
        }
    }

    /// <summary>
    /// Clears the batch data containers.
    /// </summary>
    public void ClearBatchData()
    {
        this.BatchHashData.Clear();
    }

    /// <summary>
    /// Completes the batch and flushes the data to the database.
    /// </summary>
    public void Complete()
    {
        // Pending hashes are written before the history is completed.
        if (this.ItemsToBeHashed.Count > 0)
        {
            this.AddHashesToRepository();
        }

        this.HashHistoryAdder.Complete();
    }

    /// <summary>
    /// Adds (queues) an item to the hash batch. This will hash the item.  If the item is an Email,
    /// it will also hash any descendants of the email as necessary.
    /// </summary>
    /// <param name="item">The Hash item to add to the batch.</param>
    public void QueueHashToAdd(HashItem item)
    {
        string itemId = $"[{item.Id}]";
        Log.Debug("======================================================================================================");
        Log.Debug($"{itemId} Hashing Email Item, Filename=[{item.Filename}]");

        // Non-email items are skipped with a warning and nothing is queued for them.
        if (!((FileCategory)item.FileCat).IsEmail())
        {
            Log.Warning($"{itemId} Item is not an email and should not have been queued up for email hashing.");
            return;
        }

        Log.Debug($"{itemId} Loading all descendents of me ...");
        IList<HashItem> hashDescendants = this.EmailRepo.GetAllChildHashItems(item.Id);

        this.LogDescendants(item, hashDescendants);

        //Filter out the children (attachments) that are not emails to generate their hash data
        IList<HashItem> children = hashDescendants.Where(x => ((FileCategory)x.FileCat).IsEmail()).ToList();

        //Find the child emails whose hash data has not been loaded yet
        IList<HashItem> itemsNeedingData = children.Where(x => !this.BatchHashData.ContainsKey(x.Id)).ToList();

        if (itemsNeedingData.Count > 0)
        {
            Log.Debug($"{itemId}...Loading data for children");
            this.BatchLoadData(itemsNeedingData);
        }
        else
        {
            if (hashDescendants.Count > 0)
            {
                Log.Debug($"{itemId}...Data for children already retrieved");
            }
        }

        // Child emails are hashed before the parent because the parent's attachment hash reads the
        // children's freshly set Md5Hash values.
        if (children.Count > 0)
        {
            Log.Debug($"{itemId}...Hashing {children.Count} child emails");
            foreach (HashItem childItem in children)
            {
                this.GenerateHashForEmailItem(childItem, hashDescendants);
            }
        }
        else
        {
            if (hashDescendants.Count > 0)
            {
                Log.Debug($"{itemId}...Children already hashed");
            }
        }

        Log.Debug($"{itemId}...Hashing me");
        this.GenerateHashForEmailItem(item, hashDescendants);

        // Every child email is re-queued here, so a child reached through several parents is only
        // overwritten in ItemsToBeHashed, not duplicated.
        this.SetDedupHashForItem(item);

        foreach (var child in children)
        {
            this.SetDedupHashForItem(child);
        }
    }

    /// <summary>
    /// Builds the distribution list hash from the distribution list member values.
    /// </summary>
    /// <param name="id">The record identifier.</param>
    /// <param name="columnName">The name of the column to get data from.</param>
    /// <returns>The DL value.</returns>
    private string BuildDistributionListHash(
        int id,
        string columnName)
    {
        ICollection<string> dlMemberValues = this.EmailRepo.GetDistributionListValue(id, columnName);
        // An empty list yields an empty string rather than a hash of no values.
        if (dlMemberValues.Count == 0)
        {
            return string.Empty;
        }

        // HashProvider is shared state; Md5Hash must be read right after hashing, before any other
        // HashStringList call.
        this.HashProvider.HashStringList(dlMemberValues);
        return this.HashProvider.Md5Hash;
    }

    /// <summary>
    /// Adds the hashes to repository.
    /// </summary>
    private void AddHashesToRepository()
    {
        try
        {
            // The queue is cleared even if the write throws, so a failed batch is dropped rather
            // than retried.
            this.EmailRepo.AddEmailHashes(this.ItemsToBeHashed.Values.ToList(), this.ProcessingSessionId, this.EmailHashConfigurationVersion);
        }
        finally
        {
            this.ItemsToBeHashed.Clear();
        }
    }

    /// <summary>
    /// Builds the attachment hash.
    /// </summary>
    /// <param name="item">The hash item.</param>
    /// <param name="hashDescendants">All of the hash descendants.</param>
    /// <returns>The attachment hash</returns>
    private string BuildAttachmentHash(
        HashItem item,
        IEnumerable<HashItem> hashDescendants)
    {
        string id = $"[{item.Id}]...";
        Log.Debug($"{id} Getting attachment hashes");

        // Only direct children count, ordered by descending EmbedOffset; reordering changes the
        // resulting hash.
        IList<HashItem> attachments =
            hashDescendants.Where(x => x.Pid == item.Id).OrderByDescending(x => x.EmbedOffset).ToList();
        Log.Debug($"{id}      AttachmentCount = {attachments.Count}");

        if (attachments.Count == 0)
        {
            return string.Empty;
        }

        this.LogDescendantData(id, attachments);

        IEnumerable<string> attachmentHashes = attachments.Select(x => x.Md5Hash);
        this.HashProvider.HashStringList(attachmentHashes);
        return this.HashProvider.Md5Hash;
    }

    /// <summary>
    /// Generates the hash for email item.
    /// </summary>
    /// <param name="item">The hash item.</param>
    /// <param name="hashDescendants">All hash descendants.</param>
    private void GenerateHashForEmailItem(
        HashItem item,
        IEnumerable<HashItem> hashDescendants)
    {
        string id = $"[{item.Id}]...";
        Log.Debug($"{id}Hashing item ");

        IList<string> data = this.GetHashableDataForItem(item, hashDescendants);

        this.HashProvider.HashStringList(data);
        item.Md5Hash = this.HashProvider.Md5Hash;
        item.Sha1Hash = this.HashProvider.Sha1Hash;
        Log.Debug($"{id}Md5 generated = {item.Md5Hash}");
    }

    /// <summary>
    /// To ensure backward compatibility with previous hashing version, we need to maintain the field
    /// modifier steps for generating a hash.
    /// </summary>
    private Func<object, string> GetFieldModifier()
    {
        // Versions 1 and 2 keep field case; version 3 lower-cases it. DBNull becomes an empty
        // string in every version.
        return this.EmailHashingVersion switch
        {
            1 or 2 => o => o == DBNull.Value ? string.Empty : o.ToString(),
            3 => o => o == DBNull.Value ? string.Empty : o.ToString().ToLower(),
            _ => throw new Exception($"Unknown EmailHashVersion found [{this.EmailHashingVersion}]"),
        };
    }

    /// <summary>
    /// Gets the hashable data for item.
    /// </summary>
    /// <param name="item">The hash item.</param>
    /// <param name="hashDescendants">The hash descendants.</param>
    /// <returns>The hashable data for item.</returns>
    private IList<string> GetHashableDataForItem(
        HashItem item,
        IEnumerable<HashItem> hashDescendants)
    {
        string id = $"[{item.Id}]...";
        Log.Debug($"{id} Getting hash data for Item");

        if (!this.BatchHashData.ContainsKey(item.Id))
        {
            Log.Warning($"{id} Batch data contains ({this.BatchHashData.Count}) items but this item was not found - loading it's batch data ");
            this.BatchLoadData(new List<HashItem> { item });
        }

        // The list in BatchHashData is modified in place below, so computed columns overwrite the
        // stored values.
        IList<string> hashItemData = this.BatchHashData[item.Id];

        Log.Debug($"{id} Data used to hash:");
        for (int i = 0; i < hashItemData.Count; i++)
        {
            // Computed columns are replaced by a hash of attachments or distribution-list members,
            // lower-cased, e.g. a DL with no members becomes "".
            if (this.HashableColumnList[i].TableColumnName == "CalculatedValue.AttachmentContentHash")
            {
                hashItemData[i] = this.BuildAttachmentHash(item, hashDescendants).ToLower();
            }

            if (this.HashableColumnList[i].TableName == "DistributionListMembers")
            {
                hashItemData[i] = this.BuildDistributionListHash(item.Id, this.HashableColumnList[i].ColumnName).ToLower();
            }

            Log.Debug($"{id}   [{hashItemData[i]}]");
        }

        return hashItemData;
    }

    /// <summary>
    /// Logs the descendant data.
    /// </summary>
    /// <param name="itemIdString">The item id string.</param>
    /// <param name="children">The children.</param>
    private void LogDescendantData(
        string itemIdString,
        IList<HashItem> children)
    {
        if (!Log.Logger.Default.LoggingLevel.IsLevelLoggable(LogLevel.Verbose))
        {
            return;
        }

        IEnumerable<int> attachmentIds = children.Select(x => x.Id);
        Log.Debug($"{itemIdString}      AttachmentIds   = {string.Join(", ", attachmentIds)}");
        IEnumerable<string> attachmentHashes = children.Select(x => x.Md5Hash);
        Log.Debug($"{itemIdString}      AttachmentHashes = {string.Join(", ", attachmentHashes)}");
    }

    private void LogDescendants(
        HashItem item,
        IList<HashItem> hashDescendants)
    {
        if (!Log.Logger.Default.LoggingLevel.IsLevelLoggable(LogLevel.Verbose))
        {
            return;
        }

        string id = $"[{item.Id}]";
        string allDescIds = string.Join(",", hashDescendants.Select(x => x.Id));
        Log.Debug($"{id}...Total Descendants found: [{hashDescendants.Count}], [{allDescIds}]");

        IList<HashItem> children = hashDescendants.Where(x => x.Pid == item.Id).ToList();
        string lvl1Ids = string.Join(",", children.Select(x => x.Id));
        Log.Debug($"{id}...Children found: [{children.Count}], [{lvl1Ids}]");
    }

    /// <summary>
    /// Sets the dedup hash for item.
    /// </summary>
    /// <param name="item">The item.</param>
    private void SetDedupHashForItem(HashItem item)
    {
        string id = $"[{item.Id}]...";
        Log.Debug($"{id}Generating hash properties");

        // Set HashValueToUse for item being processed
        var isEmailDescendant = item.IsEmailDescendant ?? !((FileCategory)item.FileCat).IsEmail();
        string hashValueToUse = null;
        // Stays empty when deduplication is off or the item is not eligible, so the item is stored
        // without a dedup hash.
        string dedupHash = string.Empty;

        if (this.EdaCase.Properties.DeduplicationEnabled)
        {
            hashValueToUse = DeduplicationHashProvider.GetHashValueToUseForHashItem(item, this.EdaCase.Properties.DeduplicationMethod);

            // Determine if item is eligible for dedup and set the dedup hash if it is
            if (DeduplicationProvider.IsEligibleForDeduplication(hashValueToUse, (FileCategory)item.FileCat, (FileCategory)item.Originator, item.Lvl, isEmailDescendant, item.IsCompoundChild ?? false))
            {
                dedupHash = hashValueToUse;
            }
        }

        // Re-queued items replace their pending entry but do not add history again; history is
        // only added on the first queue within the current batch.
        if (this.ItemsToBeHashed.ContainsKey(item.Id))
        {
            Log.Debug($"{id}Item already exists in dictionary");
            this.ItemsToBeHashed[item.Id] = new HashToAdd(item, dedupHash);
        }
        else
        {
            Log.Debug($"{id}Adding item to dictionary");
            this.ItemsToBeHashed.Add(item.Id, new HashToAdd(item, dedupHash));

            if (!string.IsNullOrEmpty(hashValueToUse))
            {
                this.HashHistoryAdder.QueueHashHistoryToAdd(item.Id, hashValueToUse);
            }
        }

        // After a flush the dictionary is empty, so an item queued again later can add a second
        // history entry.
        if (this.ItemsToBeHashed.Count >= BatchSize)
        {
            this.AddHashesToRepository();
        }
    }
}
