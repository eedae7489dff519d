namespace NearNativeImagingLib
{
    #region Using Directives

    using VELMELIA.GenUtils.Extensions;
    using VELMELIA.GenUtils.Sql;
    using VELMELIA.Logging;
    using ImagingRepository;
    using IXVARO.SchemaManager;
    using NearNativeImagingContract;
    using NearNativeImagingContract.DataObjects;
    using NearNativeImagingContract.Processing;
    using NearNativeImagingContract.Status;
    using NearNativeImagingLib.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    #endregion

    /// <summary>
    /// Client-side API for creating, filling, starting, querying, cancelling and deleting imaging
    /// sessions. Instances come only from the static Connect methods, so the schema is always
    /// validated first.
    /// </summary>
    public class NearNativeImaging : INearNativeImaging
    {
        private readonly ModelFactory ModelFactory;
        private readonly RepositoryFactory RepositoryFactory;

        private NearNativeImaging(ApiEnvironment apiEnvironment)
        {
            RepositoryFactory = new RepositoryFactory(apiEnvironment.RepositoryDatabase);
            ModelFactory = new ModelFactory(RepositoryFactory);
        }

        /// <summary>
        /// Creates a new Imaging Session in the Near Native Imaging queue
        /// </summary>
        /// <param name="imagingSession">The new Imaging Session object</param>
        /// <returns>The id of the new Imaging Session</returns>
        public int CreateSession(INewImagingSession imagingSession)
        {
            var sessionId = ModelFactory.ImagingSessionModel.AddImagingSession(imagingSession);
            Log.Info($"Created Imaging Session {sessionId}");
            return sessionId;
        }

        /// <summary>
        /// Adds Imaging Items to the Near Native Imaging Queue
        /// </summary>
        /// <param name="imagingItems">Imaging items to be added to the queue</param>
        /// <returns>The total number of Imaging Items added to the queue</returns>
        public int AddItems(ICollection<INewImagingItem> imagingItems)
        {
            // A null or empty collection adds nothing and returns 0 without touching the database.
            if (imagingItems.IsNullOrEmpty())
            {
                return 0;
            }
            // The session is taken from the first item only. The other items' session ids are
            // never compared against it.
            var imagingSessionId = imagingItems.First().ImagingSessionId;
            var imagingSession = ModelFactory.ImagingSessionModel.GetImagingSessionById(imagingSessionId);
            if (imagingSession == null)
            {
                throw new NearNativeImagingException($"Invalid session Id: {imagingSessionId}");
            }
            // Items may only be added before the session is started (Created). Once it has
            // started, its item set is fixed.
            if (imagingSession.State != ImagingSessionState.Created)
            {
                throw new NearNativeImagingException(
                    $"Cannot add imaging items to a session that already started. Session Id: {imagingSessionId}, state: {imagingSession.State}");
            }
            return RepositoryFactory.ImagingItemRepository.AddImagingItems(imagingItems);
        }

        /// <summary>
        /// Starts processing the Imaging Session
        /// </summary>
        /// <param name="imagingSessionId">The Imaging Session Id to process</param>
        public void StartImaging(int imagingSessionId)
        {
            ModelFactory.ImagingSessionModel.StartImaging(imagingSessionId);
        }

        /// <summary>
        /// Gets the status of the Imaging Session
        /// </summary>
        /// <param name="states">The Imaging Session states to filter</param>
        /// <param name="imagingSessionId">The Imaging Session Id to retrieve</param>
        /// <returns>The filtered status for the Imaging Session</returns>
        public IEnumerable<ISessionStatus> GetSessionStatus(
            IEnumerable<ImagingSessionState> states,
            int imagingSessionId)
        {
            return ModelFactory.ImagingSessionModel.GetSessionStatus(states, imagingSessionId);
        }

        /// <summary>
        /// Gets the Imaging Sessions queued after filtering on the session states
        /// </summary>
        /// <returns>The Imaging Sessions queued</returns>
        public IEnumerable<IImagingSession> GetActiveSessions()
        {
            // Active means any state except the terminal ones listed by the session model. Error
            // is included on purpose, so failed sessions stay visible to callers.
            var states = new List<ImagingSessionState>
            {
                ImagingSessionState.Pending,
                ImagingSessionState.InProgress,
                ImagingSessionState.Finalizing,
                ImagingSessionState.Failed
            };
            return GetSessions(states);
        }

        /// <summary>
        /// Gets a collection of Imaging Sessions from the Near Native Imaging Queue
        /// </summary>
        /// <param name="states">The Imaging Sessions states for filtering</param>
        /// <returns>A collection of Imaging Sessions</returns>
        public IEnumerable<IImagingSession> GetSessions(IEnumerable<ImagingSessionState> states)
        {
            return ModelFactory.ImagingSessionModel.GetSessions(states);
        }

        /// <summary>
        /// Cancels an Imaging Session from the Near Native Imaging Queue
        /// </summary>
        /// <param name="imagingSessionId">The Imaging Session to cancel</param>
        public void CancelSession(int imagingSessionId)
        {
            ModelFactory.ImagingSessionModel.CancelSession(imagingSessionId);
        }

        /// <summary>
        /// Deletes an Imaging Session from the Near Native Database.  Imaging Session must not have been started.
        /// </summary>
        /// <param name="imagingSessionId">The Imaging Session to delete</param>
        public void DeleteSession(int imagingSessionId)
        {
            ModelFactory.ImagingSessionModel.DeleteSession(imagingSessionId);
        }

        /// <summary>
        /// Every connection builds a fresh environment, which means the schema check runs again on
        /// each connect.
        /// </summary>
        public static INearNativeImaging ConnectToNearNativeImaging(string dbConnectionString)
        {
            return new NearNativeImaging(InitializeEnvironment(dbConnectionString));
        }

        public static INearNativeProcessing ConnectToNearNativeProcessing(string dbConnectionString)
        {
            return new NearNativeProcessing(InitializeEnvironment(dbConnectionString));
        }

        /// <summary>
        /// Creates a new environment based on the provided connection string.
        /// </summary>
        /// <param name="dbConnString">Connection string to the Near Native Database</param>
        /// <returns>The Api Environment</returns>
        private static ApiEnvironment InitializeEnvironment(string dbConnString)
        {
            try
            {
                // Parsing failures and schema failures both end up in the catch below.
                return new ApiEnvironment(DbConnector.Parse(dbConnString));
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                // The full exception is logged, then rethrown as NearNativeImagingException with
                // the original as its inner exception. Callers therefore see one exception type.
                Log.Error($"{message}{Environment.NewLine}{ex.ToLogMessage(20)}");
                throw new NearNativeImagingException(message, ex);
            }
        }
    }
}
