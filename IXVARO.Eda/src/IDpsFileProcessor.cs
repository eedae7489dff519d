using IXVARO.Dps;
using IXVARO.EdaData.Inventory;
using System;

namespace IXVARO.Eda
{
    /// <summary>
    /// Interface for the DpsFileProcessor.
    /// </summary>
    public interface IDpsFileProcessor : System.IDisposable
    {
        /// <summary>
        /// The hooks are public settable delegates, so any of them may be unassigned and null, and
        /// they can be replaced between calls. The processor is IDisposable, so whoever creates it
        /// must dispose it.
        /// </summary>
        Action<DpsDocument> AboutToCleanResources { get; set; }
        /// <summary>
        /// Takes a document and returns a document, which may be a different instance from the one
        /// passed in.
        /// </summary>
        Func<DpsDocument, DpsDocument> FilterDocument { get; set; }
        Func<InventoryItem,DpsDocument> RequestOriginatingContainer { get; set; }        

        Action<InventoryItem> RequestUuid { get; set; }
        Action<DpsDocument> TopLevelMailStoreEncountered { get; set; }

        /// <summary>
        /// Analyze a document by processing it with the appropriate handlers.
        /// </summary>
        /// <param name="document">The document we analyze</param>
        /// <param name="resumeAtOffset">
        /// The offset in the document to resume at.  If zero, then it is a new document.
        /// if it is greater than zero, it is a restart.
        /// </param>
        /// <returns>The analyzed document including decoding errors.</returns>
        DpsDocument AnalyzeDocument(DpsDocument document, int resumeAtOffset = 0);
    }

}
