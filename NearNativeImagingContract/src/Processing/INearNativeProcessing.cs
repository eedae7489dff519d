/*
 * Declares the worker-side queue operations for two matching pipelines, imaging and resizing. For
 * each, a worker can check for queued items or pending work, pick a session to prepare, process or
 * finalize (by id or as a session object), prepare it, run it, and then finalize or fail it with
 * an error text. ValidateImagingQueue and ValidateResizingQueue take the names of running agents
 * and return an int.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NearNativeImagingContract.DataObjects;

namespace NearNativeImagingContract.Processing;

public interface INearNativeProcessing
{
    bool AnyImagingItemsInQueue();

    bool AnyImagingWorkToDo();

    bool AnyResizingItemsInQueue();

    bool AnyResizingWorkToDo();

    void FailImagingSession(int sessionId,
                            string error);

    void FailResizingSession(int sessionId,
                             string error);

    void FinalizeImagingSession(int sessionId);

    void FinalizeResizingSession(int sessionId);

    IImagingSession GetSession(int sessionId);

    int GetSessionIdToFinalizeImaging();

    int GetSessionIdToFinalizeResizing();

    int GetSessionIdToPrepareImaging();

    int GetSessionIdToPrepareResizing();

    int GetSessionIdToProcessImaging();

    int GetSessionIdToProcessResizing();

    IImagingSession GetSessionToFinalizeImaging();

    IImagingSession GetSessionToFinalizeResizing();

    IImagingSession GetSessionToPrepareImaging();

    IImagingSession GetSessionToPrepareResizing();

    IImagingSession GetSessionToProcessImaging();

    IImagingSession GetSessionToProcessResizing();

    void PrepareImagingSession(int sessionId);

    void PrepareResizingSession(int sessionId);

    /// <summary>
    /// Takes no session id of its own; the config carries an ImagingSessionId alongside the agent
    /// id, batch size, attempt limit and cancellation token.
    /// </summary>
    Task ProcessImagingSessionAsync(INearNativeProcessingConfig config);

    Task ProcessResizingSessionAsync(INearNativeProcessingConfig config);

    int ValidateImagingQueue(IEnumerable<string> runningAgents);

    int ValidateResizingQueue(IEnumerable<string> runningAgents);
}
