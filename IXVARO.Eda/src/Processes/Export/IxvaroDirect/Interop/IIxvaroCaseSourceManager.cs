using System.Collections.Generic;
using IXVARO.IxvaroInterop.EdSessions;
using IXVARO.IxvaroInterop.EdSources;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect.Interop
{
    public interface IIxvaroCaseSourceManager
    {
        /// <summary>
        /// Creates a source under a session for a path and file of the given IxvaroSourceType.
        /// </summary>
        EdSource CreateSource(EdSession edSession, string path, string filename, IxvaroSourceType sourceType);
        IEnumerable<EdSource> GetSourcesForSession(EdSession session);
        EdSource GetSource(int id);
    }
}
