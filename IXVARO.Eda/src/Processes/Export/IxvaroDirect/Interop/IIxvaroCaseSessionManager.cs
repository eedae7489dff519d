using IXVARO.IxvaroInterop.EdSessions;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect.Interop
{
    /// <summary>
    /// Manages creation and retrieval of sessions for Export to IXVARO case
    /// </summary>
    public interface IIxvaroCaseSessionManager
    {
        /// <summary>
        /// Sessions are found by name together with the EDA case guid, or by session id.
        /// </summary>
        EdSession CreateSession(string sessionName, string directory, string edaCaseName, string edaCaseGuid, string creator, string workstation);
        EdSession GetSession(string sessionName, string edaCaseGuid);
        EdSession GetSession(int sessionId);
        EdSession UpdateSession(EdSession session);
        /// <summary>
        /// Returns the session after it is marked complete.
        /// </summary>
        EdSession CompleteSession(EdSession session);
        /// <summary>
        /// Reorders the documents written in a session.
        /// </summary>
        void UpdateDocOrderForDocumentsInSession(EdSession session);
    }
}
