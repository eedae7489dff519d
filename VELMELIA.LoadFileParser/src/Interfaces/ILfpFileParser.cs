/*
 * Internal contract for LFP parsing from a path or stream, limited by record type flags, a key
 * property name and a Y resolution, filling the caller's combined-records dictionary and reporting
 * failure through ErrorMessage.
 */
using VELMELIA.LoadFileParser.DataObjects;
using System.Collections.Generic;
using System.IO;

namespace VELMELIA.LoadFileParser.Interfaces;

internal interface ILfpFileParser
{
    IReadOnlyCollection<LfpDocument> Documents { get; }

    string ErrorMessage { get; }

    long ImagePageCount { get; }

    bool ParseFile(string lfpFilePath, IDictionary<string, CombinedRecordData> combinedRecords, LfpRecordTypes lfpRecordTypes, string keyProperty, int yResolution);

    bool ParseFile(Stream lfpFileStream, IDictionary<string, CombinedRecordData> combinedRecords, LfpRecordTypes lfpRecordTypes, string keyProperty, int yResolution);
}
