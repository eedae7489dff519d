using System.Collections.Generic;
using IXVARO.EdaData.Emails;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    /// <summary>
    /// Email and appointment records for inventory items, plus the hash settings used for email
    /// duplicate checks.
    /// </summary>
    public interface IEmailModel
    {
        /// <summary>
        /// Gets the email appointment for the provided inventory item id.
        /// </summary>
        /// <param name="inventoryItemId">Inventory item id.</param>
        /// <returns>null, if an email appointment with the specified id was not found.</returns>
        EmailAppointment GetEmailAppointmentForInventoryItem(int inventoryItemId);

        /// <summary>
        /// Gets the basic email info for the provided inventory item id.
        /// </summary>
        /// <param name="inventoryItemId">Inventory item id.</param>
        /// <returns>null, if an email with the specified id was not found.</returns>
        BasicEmailInfo GetBasicEmailInfoForInventoryItem(int inventoryItemId);

        /// <summary>
        /// Gets the email for the provided inventory item id.
        /// </summary>
        /// <param name="inventoryItemId">Inventory item id.</param>
        /// <returns>null, if an email with the specified id was not found.</returns>
        Email GetEmailForInventoryItem(int inventoryItemId);

        /// <summary>
        /// Sender and recipient details for all emails in the case.
        /// </summary>
        ICollection<EmailRecipientsInfo> GetEmailRecipients();
        ICollection<Email> GetEmailsForInventoryItems(IEnumerable<int> inventoryItemIds);

        /// <summary>
        /// Gets the domains related to filterable items
        /// </summary>
        ICollection<string> GetDomainsForFilterableItems();

        IEnumerable<string> GetHashConfigurationDisplayNames();
        /// <summary>
        /// Gives a batch writer for email hashes; its Complete must be called to write the last
        /// rows.
        /// </summary>
        IEmailHashBatchModel GetEmailHashBatchModel();
        ICollection<EmailAppointment> GetEmailAppointmentsForInventoryItems(IEnumerable<int> inventoryItemIds);
        /// <summary>
        /// Hash rows for the given ids, for matching emails with one another.
        /// </summary>
        IList<HashItem> GetHashItems(IEnumerable<int> inventoryIDs);

        /// <summary>
        /// Widens the given ids to every email in the same conversation, so a whole thread can be
        /// treated as one unit.
        /// </summary>
        IEnumerable<int> ExpandEmailThreadIdsOnConversationId(IEnumerable<int> ids);
    }
}
