/*
 * Collects, under one shared key, what the DAT, LFP and OPT parsers produced for it; each Add
 * method replaces the stored value, so a later record with the same key overwrites an earlier one.
 */
using System.Collections.Generic;

namespace VELMELIA.LoadFileParser.DataObjects
{
    /// <summary>
    ///     Class representing the combined data from the parsers LFP, DAT &amp; OPT files.
    /// </summary>
    public sealed class CombinedRecordData
    {
        /// <summary>
        /// Starts empty rather than null, so the field matching in LfpFileParser can enumerate keys
        /// of records created without DAT data.
        /// </summary>
        public IReadOnlyDictionary<string, DatFileFieldData> DatRecordData { get; private set; }
            = new Dictionary<string, DatFileFieldData>();

        public LfpDocument LfpData { get; private set; }

        public OptPageData OptData { get; private set; }

        public void AddDatFileRecordData(IReadOnlyDictionary<string, DatFileFieldData> datRecordData)
        {
            DatRecordData = datRecordData;
        }

        public void AddLfpDocument(LfpDocument lfpData)
        {
            LfpData = lfpData;
        }

        public void AddOptPage(OptPageData optData)
        {
            OptData = optData;
        }
    }
}
