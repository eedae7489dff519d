/*
 * Turns one LFP field line into a field record: the line must begin with the record type and Bates
 * number, then an IS line becomes a tag and any other type becomes an indexed information field.
 */
using VELMELIA.Logging;
using System;

namespace VELMELIA.LoadFileParser.DataObjects;

public sealed class LfpFieldData
{
    public int FieldIndex { get; set; }

    public string FieldName { get; set; } = string.Empty;

    public GarsaVikFieldTypes FieldType { get; set; } = GarsaVikFieldTypes.Unknown;

    public string FieldTypeString => FieldType.GetDescription();

    public string FieldValue { get; set; } = string.Empty;

    public static LfpFieldData Create(string line, string recordType, string begBates)
    {
        var searchString = recordType + ',' + begBates + ',';

        if (!line.StartsWith(searchString)) return new LfpFieldData();

        var remainder = line.Substring(searchString.Length);

        if (recordType == "IS")
        {
            return new LfpFieldData { FieldType = GarsaVikFieldTypes.Tag, FieldValue = remainder };
        }

        // Only the first comma after the prefix splits the rest, so 'XX,B1,3,a,b' gives index 3
        // and value 'a,b'; a prefix mismatch, missing comma or non-numeric index yields a default
        // record of type Unknown.
        var commaIndex = remainder.IndexOf(',');

        if (commaIndex == -1) return new LfpFieldData();

        if (!int.TryParse(remainder.Substring(0, commaIndex), out int index))
        {
            Log.Warning($"Could not parse field data line '{line}' for Information Field index.");
            return new LfpFieldData();
        }

        var value = remainder.Substring(commaIndex + 1);

        return new LfpFieldData { FieldType = GarsaVikFieldTypes.Info, FieldIndex = index, FieldValue = value };
    }
}
