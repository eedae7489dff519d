using VELMELIA.LoadFileParser.DataObjects;
using System.Collections.Generic;
using System.IO;

namespace VELMELIA.LoadFileParser.Interfaces;

/// <summary>
/// Relativity LoadFileParser
/// </summary>
public interface IParser
{
    /// <summary>
    /// Gets the combined DAT and LFP records.
    /// </summary>
    /// <value>
    /// The combined records.
    /// </value>
    IReadOnlyCollection<CombinedRecordData> CombinedRecords { get; }

    /// <summary>
    /// The detected DAT file encoding.
    /// </summary>
    EncodingTypes DatFileDetectedEncoding { get; }

    ///<summary>
    ///The detected <c>Encoding</c> description.
    ///</summary>
    string DatFileDetectedEncodingDescription { get; }

    /// <summary>
    /// DAT field names
    /// </summary>
    IList<string> DatFileFieldNames { get; set; }

    ///<summary>
    ///List that holds each PropertyDictionary record.
    ///</summary>
    IReadOnlyCollection<IReadOnlyDictionary<string, DatFileFieldData>> DatFileRecords { get; }

    ///<summary>
    ///Gets the error messages from this parser.
    ///</summary>
    IReadOnlyCollection<string> Errors { get; }

    ///<summary>
    ///Gets the list of documents parsed.
    ///</summary>
    IReadOnlyCollection<LfpDocument> LfpDocuments { get; }

    ///<summary>
    ///Gets the count of all images within all the documents parsed.
    ///</summary>
    long LfpPageCount { get; }

    ///<summary>
    ///Gets the OPT pages.
    ///</summary>
    IReadOnlyCollection<OptPageData> OptPages { get; }

    /// <summary>
    ///Gets the total page count.
    /// </summary>
    long OptTotalPageCount { get; }

    ///<summary>
    ///The global settings for the parser.
    ///</summary>
    Settings Settings { get; set; }

    /// <summary>
    /// Parses the .DAT file.
    /// </summary>
    /// <param name="datFilePath">The file path.</param>
    /// <returns><c>true</c> if file is parsed and populated correctly.</returns>
    bool ParseDatFile(string datFilePath);

    /// <summary>
    /// Parses the .DAT file.
    /// </summary>
    /// <param name="datFileStream">The DAT stream.</param>
    /// <returns><c>true</c> if file is parsed and populated correctly.</returns>
    bool ParseDatFile(Stream datFileStream);

    /// <summary>
    /// Parses the .LFP file
    /// </summary>
    /// <param name="lfpFilePath">The LFP file path.</param>
    /// <param name="lfpRecordTypes">The LFP record types.</param>
    /// <param name="yResolution">The Y resolution.</param>
    /// <returns>bool, if the file is successfully parsed.</returns>
    bool ParseLfpFile(string lfpFilePath, LfpRecordTypes lfpRecordTypes, int yResolution = 0);

    /// <summary>
    /// Parses the .LFP file
    /// </summary>
    /// <param name="lfpFileStream">The LFP stream.</param>
    /// <param name="lfpRecordTypes">The LFP record types.</param>
    /// <param name="yResolution">The Y resolution.</param>
    /// <returns>bool, if the file is successfully parsed.</returns>
    bool ParseLfpFile(Stream lfpFileStream, LfpRecordTypes lfpRecordTypes, int yResolution = 0);

    /// <summary>
    /// Parses the OPT file.
    /// </summary>
    /// <param name="optFilePath">The file path.</param>
    /// <returns>true if file is parsed successfully.</returns>
    bool ParseOptFile(string optFilePath);

    /// <summary>
    /// Parses the OPT file.
    /// </summary>
    /// <param name="optFileStream">The OPT stream.</param>
    /// <returns>true if file is parsed successfully.</returns>
    bool ParseOptFile(Stream optFileStream);
}
