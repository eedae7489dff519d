/*
 * Gives queue-processing agents one entry point onto the imaging and resizing workflows, which run
 * as parallel method pairs. These pairs check for work, find a session to prepare, process or
 * finalize, move it through those steps, fail it, and validate the queue against running agents.
 * Nearly every method delegates straight to the session model or to a queue item repository. The
 * repositories come from one factory built on the environment's database, and the model is built
 * from that same factory.
 */
namespace NearNativeImagingContract
{
    #region Using Directives

    using NearNativeImagingContract.DataObjects;
    using NearNativeImagingContract.Processing;
    using NearNativeImagingLib;
    using NearNativeImagingLib.Models;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    #endregion

    internal class NearNativeProcessing : INearNativeProcessing
    {
        private readonly ModelFactory ModelFactory;
        private readonly ImagingRepository.RepositoryFactory RepositoryFactory;

        /// <summary>
        /// The environment is used only for its RepositoryDatabase; the schema check already ran
        /// when the environment was built.
        /// </summary>
        internal NearNativeProcessing(ApiEnvironment apiEnvironment)
        {
            RepositoryFactory = new ImagingRepository.RepositoryFactory(apiEnvironment.RepositoryDatabase);
            ModelFactory = new ModelFactory(RepositoryFactory);
        }

        public bool AnyImagingItemsInQueue()
        {
            return RepositoryFactory.ImagingQueueItemRepository.AnyInQueue();
        }

        public bool AnyImagingWorkToDo()
        {
            // Checks run in order and stop at the first hit: queued items first, then a session to
            // prepare, then one to finalize. A returned id above 0 counts as work, so 0 or a
            // negative id means none. Sessions waiting only to be processed are not checked here.
            return AnyImagingItemsInQueue()
                || GetSessionIdToPrepareImaging() > 0
                || GetSessionIdToFinalizeImaging() > 0;
        }

        public bool AnyResizingItemsInQueue()
        {
            return RepositoryFactory.ResizingQueueItemRepository.AnyInQueue();
        }

        public bool AnyResizingWorkToDo()
        {
            // Follows the same order and id rule as AnyImagingWorkToDo, using the resizing queue
            // and resizing session ids.
            return AnyResizingItemsInQueue()
                || GetSessionIdToPrepareResizing() > 0
                || GetSessionIdToFinalizeResizing() > 0;
        }

        public void FailImagingSession(int sessionId, string error)
        {
            ModelFactory.ImagingSessionModel.FailImagingSession(sessionId, error);
        }

        public void FailResizingSession(int sessionId, string error)
        {
            ModelFactory.ImagingSessionModel.FailResizingSession(sessionId, error);
        }

        public void FinalizeImagingSession(int sessionId)
        {
            ModelFactory.ImagingSessionModel.FinalizeImagingSession(sessionId);
        }

        public void FinalizeResizingSession(int sessionId)
        {
            ModelFactory.ImagingSessionModel.FinalizeResizingSession(sessionId);
        }

        public IImagingSession GetSession(int sessionId)
        {
            return ModelFactory.ImagingSessionModel.GetImagingSessionById(sessionId);
        }

        public int GetSessionIdToFinalizeImaging()
        {
            return ModelFactory.ImagingSessionModel.GetSessionIdToFinalizeImaging();
        }

        public int GetSessionIdToFinalizeResizing()
        {
            return ModelFactory.ImagingSessionModel.GetSessionIdToFinalizeResizing();
        }

        public int GetSessionIdToPrepareImaging()
        {
            return ModelFactory.ImagingSessionModel.GetSessionIdToPrepareImaging();
        }

        public int GetSessionIdToPrepareResizing()
        {
            return ModelFactory.ImagingSessionModel.GetSessionIdToPrepareResizing();
        }

        public int GetSessionIdToProcessImaging()
        {
            return ModelFactory.ImagingSessionModel.GetSessionIdToProcessImaging();
        }

        public int GetSessionIdToProcessResizing()
        {
            return ModelFactory.ImagingSessionModel.GetSessionIdToProcessResizing();
        }

        /// <summary>
        /// Each GetSessionTo method passes the id straight to GetSession without checking it. When
        /// no session is waiting, the id, for example 0, is still looked up, and the result depends
        /// on GetImagingSessionById.
        /// </summary>
        public IImagingSession GetSessionToFinalizeImaging()
        {
            return GetSession(GetSessionIdToFinalizeImaging());
        }

        public IImagingSession GetSessionToFinalizeResizing()
        {
            return GetSession(GetSessionIdToFinalizeResizing());
        }

        public IImagingSession GetSessionToPrepareImaging()
        {
            return GetSession(GetSessionIdToPrepareImaging());
        }

        public IImagingSession GetSessionToPrepareResizing()
        {
            return GetSession(GetSessionIdToPrepareResizing());
        }

        public IImagingSession GetSessionToProcessImaging()
        {
            return GetSession(GetSessionIdToProcessImaging());
        }

        public IImagingSession GetSessionToProcessResizing()
        {
            return GetSession(GetSessionIdToProcessResizing());
        }

        public void PrepareImagingSession(int sessionId)
        {
            ModelFactory.ImagingSessionModel.PrepareImagingSession(sessionId);
        }

        public void PrepareResizingSession(int sessionId)
        {
            ModelFactory.ImagingSessionModel.PrepareResizingSession(sessionId);
        }

        public async Task ProcessImagingSessionAsync(INearNativeProcessingConfig config)
        {
            // The token only keeps Task.Run from starting the work if it is already cancelled;
            // once running, the model receives the whole config, token included.
            // ConfigureAwait(false) lets the continuation resume off the caller's context.
            await Task.Run(() => ModelFactory.ImagingSessionModel.ProcessImagingSession(config), config.CancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task ProcessResizingSessionAsync(INearNativeProcessingConfig config)
        {
            // Same start and cancellation rules as ProcessImagingSessionAsync, applied to resizing
            // sessions.
            await Task.Run(() => ModelFactory.ImagingSessionModel.ProcessResizingSession(config), config.CancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        public int ValidateImagingQueue(IEnumerable<string> runningAgents)
        {
            // The running agent names are passed through unchanged; the returned count comes from
            // the repository.
            return RepositoryFactory.ImagingQueueItemRepository.ValidateQueue(runningAgents);
        }

        public int ValidateResizingQueue(IEnumerable<string> runningAgents)
        {
            return RepositoryFactory.ResizingQueueItemRepository.ValidateQueue(runningAgents);
        }
    }
}
