using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Eda;

/// <summary>Reports the result of a <see cref="IProcessingOperations.Delete"/> call.</summary>
internal record DeleteResult
{
    /// <summary>Number of custodians added in error while removing the library database files.</summary>
    public int CustodiansDeleted { get; set; }

    /// <summary>Number of documents abandoned in error while removing the library database files.</summary>
    public int DocumentsDeleted { get; set; }

    /// <summary>Number of errors encountered while removing the library database files.</summary>
    public int Errors { get; set; }

    /// <summary>Collection of primary keys from <c>tbl_DataSources</c> table, identifying which sources the caller must subsequently pass to <c>IEdaRepository.SynchronizeInventory</c></summary>
    public IEnumerable<int> SourceIdsToSynchronize { get; set; } = new List<int>();

    /// <summary>Number of sources added in error while removing the library database files.</summary>
    public int SourcesDeleted { get; set; }

    /// <summary>Simple combination of two results, yields the union of the collections (left result's ordering guaranteed)</summary>
    public static DeleteResult operator +(DeleteResult a, DeleteResult b) => new()
    {
        CustodiansDeleted = a.CustodiansDeleted + b.CustodiansDeleted,
        SourcesDeleted = a.SourcesDeleted + b.SourcesDeleted,
        DocumentsDeleted = a.DocumentsDeleted + b.DocumentsDeleted,
        Errors = a.Errors + b.Errors,
        SourceIdsToSynchronize = a.SourceIdsToSynchronize.Union(b.SourceIdsToSynchronize)
    };
}
