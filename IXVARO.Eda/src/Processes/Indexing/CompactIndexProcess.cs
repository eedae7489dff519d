/*
 * Runs index compaction for the case's indexer on a worker thread. The calling thread polls every
 * two seconds to report progress and aborts the worker once the process is cancelled. Afterwards
 * it reports either a failure or any exception the processor recorded.
 */
using System;
using System.Threading;
using IXVARO.EdaData;
using IXVARO.Eda.Models;
using IXVARO.Eda.Util;

namespace IXVARO.Eda.Processes.Indexing;

public class CompactIndexProcess : ProcessBase
{
	public CompactIndexProcess(IEdaCase edaCase, ProcessConfig processConfig)
        : base(edaCase, processConfig)
	{
        // The dtSearch engine path is set before any indexing call can run.
        DtSearchUtil.SetDtSearchEnginePath();
    }

    protected override Activities Activity => Activities.PropagateIndex;

    protected override void ExecuteProcess()
	{
		var indexerProcessor = GetAgentProcessor<IndexerProcessor>();
		var success = false;

		var indexerThread = new Thread(() =>
		{
			try
			{
				indexerProcessor.CompactIndexes();
				success = true;
			}
			catch (Exception ex) when (!(ex is ThreadAbortException))
			{
				// success stays false and is reported after the thread ends.
				VELMELIA.Logging.Log.Error(ex);
			}
		});

		indexerThread.Start();

		while (indexerThread.IsAlive)
		{
			Thread.Sleep(2000);
			UpdateProcess();

			if (Cancelled)
			{
				indexerThread.Abort();
			}
		}

		if (Cancelled)
		{
			return;
		}

		// success is still false only when CompactIndexes threw; that error was already logged
		// inside the worker.
		if (!success)
		{
			throw new Exception("Unhandled exception occurred attempting to compact indexes");
		}

		// An exception recorded on the processor is rethrown even when CompactIndexes returned
		// normally.
		if (indexerProcessor.LastException != null)
		{
			throw indexerProcessor.LastException;
		}
	}
}
