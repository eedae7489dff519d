/*
 * Buffers pairs of item id and hash string and writes them to the email repository's hash history
 * in groups of up to a thousand, each tagged with the version number given at construction.
 * Callers must call Complete at the end so the last partial group is written.
 */
namespace IXVARO.Eda.Models.CaseModels.Metadata;

using IXVARO.EdaData.Emails;
using IXVARO.EdaRepository.CaseRepos.Metadata;

internal sealed class EmailHashHistoryBatchModel : IEmailHashHistoryBatchModel
{
    private const int BatchSize = 1000;
    private readonly int EmailHashVersionNumber;

    private readonly IEmailRepository EmailRepo;
    private readonly List<HashData> HashesToAdd;

    internal EmailHashHistoryBatchModel(
        IEmailRepository emailRepository,
        int emailHashVersionNumber)
    {
        this.EmailRepo = emailRepository;
        this.EmailHashVersionNumber = emailHashVersionNumber;
        this.HashesToAdd = new List<HashData>(BatchSize);
    }

    public void Complete()
    {
        if (this.HashesToAdd.Count == 0)
        {
            return;
        }

        this.AddHashData();
    }

    public void QueueHashHistoryToAdd(int id, string hash)
    {
        this.HashesToAdd.Add(new HashData(id, hash));

        if (this.HashesToAdd.Count >= BatchSize)
        {
            this.AddHashData();
        }
    }

    private void AddHashData()
    {
        try
        {
            // The finally block empties the list even when the write throws, so the next queued
            // entry starts a fresh group.
            this.EmailRepo.AddEmailHashHistory(this.HashesToAdd, this.EmailHashVersionNumber);
        }
        finally
        {
            this.HashesToAdd.Clear();
        }
    }
}
