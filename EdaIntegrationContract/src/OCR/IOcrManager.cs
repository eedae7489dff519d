/*
 * Gives access to the OCR engines and the shared OCR settings, tracks which engine is active, and
 * lists the file types OCR accepts.
 */
using System.Collections.Generic;

namespace EdaIntegrationContract.OCR
{
    public interface IOcrManager
    {
        IOcrEngine ActiveOcrEngine { get; }
        IOcrProperties Properties { get; }
        /// <summary>
        /// Looks up an engine by its interface type, for example
        /// GetOcrEngine&lt;IAbbyyOcrEngine&gt;(); the class constraint admits interface types, and
        /// the IOcrEngine constraint limits T to engine types.
        /// </summary>
        T GetOcrEngine<T>() where T : class, IOcrEngine;
        List<string> GetValidOcrFileTypes();
        /// <summary>
        /// The active engine is changed only through this method, since ActiveOcrEngine has no
        /// setter.
        /// </summary>
        void SetActiveOcrEngine(IOcrEngine ocrEngine);
        void UpdateProperties();
    }
}
