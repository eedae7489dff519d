/*
 * Describes an importer that begins an import for a project, pushes documents under an import
 * session id, ends the import and raises an event with push results.
 */
using System;

namespace LANROZO.CommunicatorContract
{
    public interface IC9RCommunicator
    {
        void BeginImport(string lanroZoConnectionString, Guid projectId);

        void EndImport();

        void PushDocument(Guid importSessionId, IC9RDocument document);

        event PushCompletedCallback PushCompleted;
    }
}
