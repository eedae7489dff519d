using System;
using System.IO;
using PriviDor.QuaroVik.ExtensionLibrary;
using PriviDor.QuaroVik.FileSystems;
using PriviDor.QuaroVik.FileSystems.Cellebrite;
using Newtonsoft.Json;

namespace PriviDor.QuaroVik.UfdrDataModel.Configuration;

/// <summary>
/// Serializable:
/// Important folders used in the Options object for a single parse
/// </summary>
public class UfdrFileSystem
{
    /// <summary>
    /// When files are brought in from the Ufdr, they will always go into this folder
    ///
    ///     'OutputFolder/UfdrChunkData/## Subfolders for Audio##/[extract handles path]'
    /// </summary>
    [JsonIgnore]
    public const string ChunkDataFolderName = "UfdrChunkData";

    /// <summary>
    /// This JSON file is the PreParsedChunks.json file that holds the Cellebrite Chunk Metadata
    /// OutputFolder/UfdrChunkData/PreParsedChunks.json
    /// </summary>
    [JsonIgnore]
    public const string PreParseChunkFileName = "PreParsedChunks.json";

    /// <summary>
    /// This is set by the application performing the extraction, it defaults to being a subfolder
    /// of the UFDR file location.
    /// </summary>
    [JsonProperty]
    public string OutputFolder { get; set; }

    /// <summary>
    /// Files brought out of sqlite (such as SMS items) will be deposited in this location
    /// so that they can be found by source and extraction locations.
    /// </summary>
    [JsonIgnore]
    public string TempFolder { get; }

    /// <summary>
    /// This controls the number of places saved in a subfolder path
    /// </summary>
    /// <example>
    /// myFile.pdf fileID is 7b49ef63-2254-4bb5-9fb1-4d1605cebb3
    ///     7b/4/9ef63-2254-4bb5-9fb1-4d1605cebb3
    /// </example>
    [JsonProperty]
    public int LengthOfNumberFormatForSubDirs { get; set; } = 5;

     /// <summary>
    /// The output and temp folders control where a Ufdr unpacks all files for work processing.
    /// </summary>
    public UfdrFileSystem(string outputFolder, string tempFolder , string chunkName = null, bool resetFolders = false)
    {
        // A null outputFolder makes Path.Combine in PreParseChunkDirectory throw, so construction
        // requires it.
        OutputFolder = outputFolder;
        TempFolder = tempFolder;

        // Output is reset before the chunk directory, which is a subfolder of it and would be lost
        // if the parent were reset afterwards.
        DirectoryEx.ResetDirectory(nameof(OutputFolder), OutputFolder, resetFolders, true);
        // PreParseChunkDirectory is derived from OutputFolder, so OutputFolder must be assigned
        // before this line.
        DirectoryEx.ResetDirectory(nameof(PreParseChunkDirectory), PreParseChunkDirectory, resetFolders, true);
        // TempFolder is only set here; it is read-only and not serialised, so a deserialised
        // instance has no temp folder.
        DirectoryEx.ResetDirectory(nameof(TempFolder), TempFolder, resetFolders, true);

        // A null chunk name is stored as empty so readers never need a null check.
        ChunkName = chunkName ?? string.Empty;
    }


    /// <summary>
    /// The name of the chunk to process, empty when not set
    /// </summary>
    [JsonProperty]
    [Obsolete]
    public string ChunkName { get; set; }


    /// <summary>
    /// This is where the Pre-Parsed Ufdr Chunk Data will be deposited for quick reference by the batch converter, this is a
    /// set of JSON files hard-coded name for reference. The users of the Options class can iterate over the
    /// files to set our which ones to process. that way the overall options document can specify a weekly chunk and
    /// batch only it for processing. 
    /// </summary>
    [JsonIgnore]
    public string PreParseChunkDirectory => Path.Combine(OutputFolder, ChunkDataFolderName);

    /// <summary>
    /// This is the JSON version of the ChunkMetadata
    /// </summary>
    [JsonIgnore]
    public string PreParseChunkFile => Path.Combine(PreParseChunkDirectory, PreParseChunkFileName);
}
