namespace IXVARO.EdaRepository.CaseRepos.Metadata;

using System;
using System.Collections.Generic;

using IXVARO.EdaData.Emails;

/// <summary>
/// Case database repository interface for EMails.
/// </summary>
public interface IEmailRepository
{
    /// <summary>
    /// Adds the email hashes.
    /// </summary>
    /// <param name="valuesToAdd">collection of items with all the data for the hash</param>
    /// <param name="processingSessionId">The processing session id.</param>
    void AddEmailHashes(IList<HashToAdd> valuesToAdd, int processingSessionId, int emailHashConfigurationVersion);

    /// <summary>
    /// Stores the email hash and its associated email data into the hash history.
    /// </summary>
    /// <param name="hashData">IEnumerable of hash data including the hash id, hash value and source</param>
    /// <param name="emailHashVersionNumber">The version of the email hash</param>
    void AddEmailHashHistory(IEnumerable<HashData> hashData, int emailHashVersionNumber);

    /// <summary>
    /// Gets all child HashItems given a top-level (non top_parent) email container
    /// </summary>
    /// <param name="itemId">The item id.</param>
    IList<HashItem> GetAllChildHashItems(int itemId);

    /// <summary>
    /// Gets the basic email info for a single inventory item.
    /// </summary>
    BasicEmailInfo GetBasicEmailInfoForInventoryItem(int inventoryItemId);

    /// <summary>
    /// Gets the data for hashing for the given email hash member. Data is returned as a list (of size hashLevel) of lists (unsorted) of strings
    /// </summary>
    /// <param name="ids"></param>
    /// <param name="hashableColumnList"></param>
    /// <param name="fieldModifier"></param>
    IList<IList<string>> GetDataForHashing(IEnumerable<int> ids, IList<EmailHashMemberValue> hashableColumnList, Func<object, string> fieldModifier);

    /// <summary>
    /// Reads the distribution list values held in the named column for one inventory item.
    /// </summary>
    ICollection<string> GetDistributionListValue(int inventoryId, string columnName);
    /// <summary>
    /// Gets the email domains used for filtering.
    /// </summary>
    ICollection<string> GetDomainsForFilterableItems();
    /// <summary>
    /// Gets the appointment data for a single inventory item.
    /// </summary>
    EmailAppointment GetEmailAppointmentForInventoryItem(int inventoryItemId);

    /// <summary>
    /// Batch form of GetEmailAppointmentForInventoryItem, for many inventory item ids at once.
    /// </summary>
    ICollection<EmailAppointment> GetEmailAppointmentsForInventoryItems(IEnumerable<int> inventoryItemIds);

    /// <summary>
    /// Gets the contact data for a single inventory item.
    /// </summary>
    EmailContact GetEmailContactForInventoryItem(int inventoryItemId);

    /// <summary>
    /// Gets the Email for inventory item.
    /// </summary>
    /// <param name="inventoryItemId">The inventory item id.</param>
    /// <returns>Email</returns>
    Email GetEmailForInventoryItem(int inventoryItemId);

    /// <summary>
    /// Gets the journal data for a single inventory item.
    /// </summary>
    EmailJournal GetEmailJournalForInventoryItem(int inventoryItemId);

    /// <summary>
    /// Gets the email recipients.
    /// </summary>
    /// <param name="lastInventoryConversant">The RecipiendId</param>
    ICollection<EmailRecipientsInfo> GetEmailRecipients(int lastInventoryConversant);

    /// <summary>
    /// Batch form of GetEmailForInventoryItem, for many inventory item ids at once.
    /// </summary>
    ICollection<Email> GetEmailsForInventoryItems(IEnumerable<int> inventoryItemIds);

    /// <summary>
    /// Gets the task data for a single inventory item.
    /// </summary>
    EmailTask GetEmailTaskForInventoryItem(int inventoryItemId);

    /// <summary>
    /// Gets the display names of the email hash configurations.
    /// </summary>
    IEnumerable<string> GetHashConfigurationDisplayNames();

    /// <summary>
    /// Gets item info for the given emails: MessageID_Index, MessageID_Position, MessageID_ParentIndex (and PublicFolderPath, InventoryId, ParentVerb1, ParentVerb2 and ParentVerb3)
    /// </summary>
    /// <param name="inventoryIDs"></param>
    IList<HashItem> GetHashItems(IEnumerable<int> inventoryIDs);

    /// <summary>
    /// Expands the given email ids on their conversation id, so the result can hold more ids than
    /// were passed in.
    /// </summary>
    IEnumerable<int> ExpandEmailThreadIdsOnConversationId(IEnumerable<int> ids);
}
