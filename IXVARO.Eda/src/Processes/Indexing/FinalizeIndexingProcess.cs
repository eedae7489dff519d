/*
 * Finalizes indexing for one job through the indexer processor of the job's processing session,
 * and returns its LastException as the job's outcome instead of throwing it.
 */
using System;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Processes.Indexing;

public class FinalizeIndexingProcess : JobProcessBase
{
    public FinalizeIndexingProcess(IEdaCase edaCase, ProcessConfig config)
        : base(edaCase, config)
    {
    }

    protected override Activities Activity => Activities.Indexer_Finalize;

    protected override Exception ProcessJob(Job job)
    {
        var indexerProcessor = GetAgentProcessor<IndexerProcessor>(job.ProcSessId);
        indexerProcessor.FinalizeIndexing();
        return indexerProcessor.LastException;
    }
}
