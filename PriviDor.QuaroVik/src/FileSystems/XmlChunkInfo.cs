/*
 * Holds where one chunk's XML sits in a report and how its search and extraction went, as a
 * JSON-serializable record with value equality over all these properties.
 */
using System;
using PriviDor.QuaroVik.ExtensionLibrary;
using Newtonsoft.Json;

namespace PriviDor.QuaroVik.FileSystems;

public record XmlChunkInfo
{
  /// <summary>
  /// Starts as true, so a chunk counts as failed until some code sets this to false.
  /// </summary>
  [JsonProperty] public bool          Failed              { get; set; } = true;
  [JsonProperty] public bool          Found               { get; set; }
  [JsonProperty] public string        Name                { get; set; } = "";
  [JsonProperty] public string        FilePath            { get; set; } = "";
  [JsonProperty] public ulong         UfdrItemStart       { get; set; }
  [JsonProperty] public ulong         ItemCount           { get; set; }
  /// <summary>
  /// Both offsets start at -1 rather than 0, so an unset value can be told apart from an offset at
  /// the very start of the file.
  /// </summary>
  [JsonProperty] public long          ReportXmlLocationStart  { get; set; } = -1;
  [JsonProperty] public long          ReportXmlLocationEnd    { get; set; } = -1;
  [JsonProperty] public ulong         ChunkXmlFileSize        { get; set; }
  [JsonProperty] public TimeSpan      SearchTime          { get; set; } = TimeSpan.Zero;
  [JsonProperty] public TimeSpan      ExtractionTime      { get; set; } = TimeSpan.Zero;

  /// <summary>
  /// Logs only the name, item range, offsets and formatted size; FilePath, flags and timings are
  /// left out.
  /// </summary>
  public override string ToString() => $"XmlChunkInfo(" +
                                       $"Name={Name}," +
                                       $"UfdrItemStart={UfdrItemStart}," +
                                       $"ItemCount={ItemCount}," +
                                       $"Start={ReportXmlLocationStart}," +
                                       $"End={ReportXmlLocationEnd}," +
                                       $"ChunkXmlFileSize={ChunkXmlFileSize.FormatAsBytes()})";
}
