using System.Collections.Generic;

namespace IXVARO.IxvaroInterop.Document
{
    /// <summary>
    /// Documents read in batches: each enumerated item is one batch.
    /// </summary>
    internal interface IDocumentBatchRetriever : IEnumerable<IList<ConcreteIxvaroDocument>>
    {
    }
}
