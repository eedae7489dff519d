/*
 * Declares the session store: sessions are added, looked up by id, listed or summarized by state,
 * and moved through states, with separate pending and finalize steps for imaging and resizing.
 * Progress counters for processed and resized documents and pages, and error messages, are written
 * here too. FinalizeSession takes an optional state and message and a flag that defaults to true,
 * and the parameterless getters return a single session id for the next step.
 */
using NearNativeImagingContract;
using NearNativeImagingContract.DataObjects;
using NearNativeImagingContract.Status;
using System.Collections.Generic;

namespace ImagingRepository
{
    public interface IImagingSessionRepository
    {
        int AddImagingSession(INewImagingSession imgSession);

        void FinalizeSession(int sessionId, ImagingSessionState? state = null, string message = null, bool isFinalized = true);

        IImagingSession GetImagingSessionById(int sessionId);

        int GetPendingImagingSessionId();

        int GetPendingResizingSessionId();

        int GetSessionIdToFinalizeImaging();

        int GetSessionIdToFinalizeResizing();

        IEnumerable<IImagingSession> GetSessions(IEnumerable<ImagingSessionState> states);

        ImagingSessionState GetSessionState(int sessionId);

        IEnumerable<ISessionStatus> GetSessionStatus(IEnumerable<ImagingSessionState> states, int sessionId);

        void SetImagingSessionPending(int sessionId);

        void SetResizingSessionPending(int sessionId);

        void UpdateErrorMessage(int sessionId, ImagingSessionState newState, string message);

        void UpdateImagingSessionState(int sessionId, ImagingSessionState state);

        void UpdateProcessedDocuments(int sessionId, int processedDocs, int processedPages);

        void UpdateResizedDocuments(int sessionId, int resizedDocs, int resizedPages);
    }
}
