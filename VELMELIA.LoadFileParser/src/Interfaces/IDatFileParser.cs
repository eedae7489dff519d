/*
 * Internal contract for DAT parsing from a path or stream using the given Settings, adding results
 * to a dictionary the caller owns; a false return goes with ErrorMessage.
 */
using VELMELIA.LoadFileParser.DataObjects;
using System.Collections.Generic;
using System.IO;

namespace VELMELIA.LoadFileParser.Interfaces;

internal interface IDatFileParser
{
    EncodingTypes DetectedEncodingType { get; }

    string ErrorMessage { get; }

    IList<string> FieldNames { get; }

    IReadOnlyCollection<IReadOnlyDictionary<string, DatFileFieldData>> Records { get; }

    bool ParseFile(string datFilePath, Settings settings, IDictionary<string, CombinedRecordData>combinedRecords);

    bool ParseFile(Stream datFileStream, Settings settings, IDictionary<string, CombinedRecordData>combinedRecords);
}
