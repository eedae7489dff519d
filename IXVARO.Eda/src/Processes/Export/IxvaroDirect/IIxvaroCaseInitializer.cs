using IXVARO.Eda.Processes.Export.IxvaroDirect.Interop;
using IXVARO.IxvaroInterop.EdSessions;
using System.Collections.Generic;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    /// <summary>
    /// Responsibility of this class is to initialize Lookup Values of Case and create an edSession for given writer config
    /// </summary>
    public interface IIxvaroCaseInitializer
    {
        /// <summary>
        /// Reuses the session for the given config when one exists, otherwise creates it.
        /// </summary>
        EdSession GetOrCreateSession(IxvaroDocumentWriterConfig config);
        void InitializeFields(IxvaroDocumentWriterConfig config);
        /// <summary>
        /// Sets up the case lookup values, including the custodians named in the export.
        /// </summary>
        void InitializeLookupValues(IIxvaroCase ixvaroCase, IEnumerable<string> custodianNamesInExport);
    }
}
