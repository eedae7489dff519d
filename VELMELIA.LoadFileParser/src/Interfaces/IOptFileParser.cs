/*
 * Public contract for OPT parsing from a path or stream into the caller's combined-records
 * dictionary, which then exposes the parsed pages and total page count.
 */
using VELMELIA.LoadFileParser.DataObjects;
using System.Collections.Generic;
using System.IO;

namespace VELMELIA.LoadFileParser.Interfaces;

public interface IOptFileParser
{
    string ErrorMessage { get; }

    IReadOnlyCollection<OptPageData> OptPages { get; }

    long TotalPageCount { get; }

    bool ParseFile(string optFilePath, IDictionary<string, CombinedRecordData> combinedRecords);

    bool ParseFile(Stream optFileStream, IDictionary<string, CombinedRecordData> combinedRecords);
}
