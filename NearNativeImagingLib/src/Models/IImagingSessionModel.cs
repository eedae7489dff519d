/*
 * Declares the operations on imaging sessions: adding, looking up, listing by state, deleting and
 * cancelling them, alongside two parallel workflows for imaging and resizing. Each workflow has
 * prepare, start, process, finalize and fail steps, and getters that return a session id for its
 * prepare, process and finalize stages. The process steps take a config rather than a session id.
 */
using System.Collections.Generic;
using NearNativeImagingContract;
using NearNativeImagingContract.DataObjects;
using NearNativeImagingContract.Processing;
using NearNativeImagingContract.Status;

namespace NearNativeImagingLib.Models
{
	public interface IImagingSessionModel
	{
		int AddImagingSession(INewImagingSession imagingSession);

    IImagingSession GetImagingSessionById(int sessionId);
    
    IEnumerable<IImagingSession> GetSessions(IEnumerable<ImagingSessionState> states);

		/// <summary>
		/// Takes both a state filter and a session id, and returns a collection of statuses rather
		/// than a single one.
		/// </summary>
		IEnumerable<ISessionStatus> GetSessionStatus(IEnumerable<ImagingSessionState> states, int sessionId);

		void DeleteSession(int sessionId);

    void PrepareImagingSession(int sessionId);

    void FinalizeImagingSession(int sessionId);
        
		void CancelSession(int sessionId);

    void StartImaging(int sessionId);

    void ProcessImagingSession(INearNativeProcessingConfig config);

    void FailImagingSession(int sessionId, string error);
		
    int GetSessionIdToPrepareImaging();
		int GetSessionIdToFinalizeImaging();

    int GetSessionIdToProcessImaging();
    
    void PrepareResizingSession(int sessionId);

    void FinalizeResizingSession(int sessionId);

    void StartResizing(int sessionId);

    void ProcessResizingSession(INearNativeProcessingConfig config);
    
    void FailResizingSession(int sessionId, string error);

    int GetSessionIdToPrepareResizing();
    int GetSessionIdToFinalizeResizing();
    int GetSessionIdToProcessResizing();

    void UpdateImagingSessionState(int sessionId, ImagingSessionState state);
    /// <summary>
    /// Unlike UpdateImagingSessionState, this also takes a message along with the new state.
    /// </summary>
    void UpdateErrorMessage(int sessionId, ImagingSessionState newState, string message);
  }
}
