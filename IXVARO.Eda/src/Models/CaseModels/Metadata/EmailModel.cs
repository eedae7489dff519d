/*
 * Serves email data for a case, mostly by passing each call straight to the email repository. Only
 * two methods use the case itself. GetEmailRecipients reads a cached value to pass to the
 * repository query. GetEmailHashBatchModel builds a hashing batch model wired to its own hash
 * history batcher.
 */
namespace IXVARO.Eda.Models.CaseModels.Metadata;

using IXVARO.EdaData.Emails;
using IXVARO.EdaRepository.CaseRepos.Metadata;

internal sealed class EmailModel : IEmailModel
{
    private readonly IEdaCase EdaCase;
    private readonly IEmailRepository EmailRepo;

    internal EmailModel(
        IEmailRepository emailRepository,
        IEdaCase edaCase)
    {
        this.EmailRepo = emailRepository;
        this.EdaCase = edaCase;
    }

    public IEnumerable<int> ExpandEmailThreadIdsOnConversationId(IEnumerable<int> ids)
    {
        return this.EmailRepo.ExpandEmailThreadIdsOnConversationId(ids);
    }

    public BasicEmailInfo GetBasicEmailInfoForInventoryItem(int inventoryItemId)
    {
        return this.EmailRepo.GetBasicEmailInfoForInventoryItem(inventoryItemId);
    }

    public ICollection<string> GetDomainsForFilterableItems()
    {
        return this.EmailRepo.GetDomainsForFilterableItems();
    }

    public EmailAppointment GetEmailAppointmentForInventoryItem(int inventoryItemId)
    {
        return this.EmailRepo.GetEmailAppointmentForInventoryItem(inventoryItemId);
    }

    public ICollection<EmailAppointment> GetEmailAppointmentsForInventoryItems(IEnumerable<int> inventoryItemIds)
    {
        return this.EmailRepo.GetEmailAppointmentsForInventoryItems(inventoryItemIds);
    }

    public Email GetEmailForInventoryItem(int inventoryItemId)
    {
        return this.EmailRepo.GetEmailForInventoryItem(inventoryItemId);
    }

    public IEmailHashBatchModel GetEmailHashBatchModel()
    {
        // Each call returns a new batch model with a new history batcher that shares this
        // repository. The history batcher receives the case's EmailHashingVersion, while the batch
        // model passes the case's EmailHashConfigurationVersion when it saves the hashes
        // themselves.
        return new EmailHashBatchModel(this.EmailRepo, new EmailHashHistoryBatchModel(this.EmailRepo, this.EdaCase.Properties.EmailHashingVersion), this.EdaCase);
    }

    public ICollection<EmailRecipientsInfo> GetEmailRecipients()
    {
        // When nothing is cached under this key, 0 is used, and the value goes unchanged to the
        // repository query.
        int lastInventoryConversant = this.EdaCase.Cache.GetIntValue("LAST_INVENTORY_CONVERSANT", 0);
        return this.EmailRepo.GetEmailRecipients(lastInventoryConversant);
    }

    public ICollection<Email> GetEmailsForInventoryItems(IEnumerable<int> inventoryItemIds)
    {
        return this.EmailRepo.GetEmailsForInventoryItems(inventoryItemIds);
    }

    public IEnumerable<string> GetHashConfigurationDisplayNames()
    {
        return this.EmailRepo.GetHashConfigurationDisplayNames();
    }

    public IList<HashItem> GetHashItems(IEnumerable<int> inventoryIDs)
    {
        return this.EmailRepo.GetHashItems(inventoryIDs);
    }
}
