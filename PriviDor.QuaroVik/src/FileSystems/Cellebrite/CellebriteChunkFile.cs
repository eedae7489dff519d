/*
 * Pairs one XML chunk's location data with its model type, sequence number, IMEI and time zone id
 * for JSON serialization with Newtonsoft. Name and FilePath are read through from Chunk, and
 * ChunkSequenceName is built from ModelType and SequenceId by GenerateKeyName.
 */
using Newtonsoft.Json;

namespace PriviDor.QuaroVik.FileSystems.Cellebrite;

public class CellebriteChunkFile
{
  /// <summary>
  /// Kept out of JSON, while FilePath is written, even though both read from Chunk.
  /// </summary>
  [JsonIgnore]               public string                   Name            => Chunk.Name;
  [JsonProperty]             public string                   FilePath        => Chunk.FilePath;
  [JsonProperty] public CellebriteFormat.ModelTypes      ModelType            { get; set; } = CellebriteFormat.ModelTypes.Call;
  [JsonProperty] public XmlChunkInfo                     Chunk                { get; set; } = new();
  [JsonProperty] public int                              SequenceId           { get; set; }
  [JsonProperty] public string                           Imei                 { get; set; } = "";
  [JsonProperty] public string                           UfdrTimeZoneId       { get; set; } = string.Empty;
  /// <summary>
  /// The format string becomes "D08" at the default width, so "Call" and 42 give "Call00000042"; a
  /// longer id is written in full, not cut.
  /// </summary>
  public static         string GenerateKeyName(string modelType, int sequenceId, int sequenceNumberWidth = 8) => modelType + 
                                                                                                                sequenceId.ToString($"D0{sequenceNumberWidth}");

  [JsonProperty] public string                           ChunkSequenceName    => GenerateKeyName(ModelType.ToString(),
                                                                                                 SequenceId) ?? "";

  public override string ToString() => $"CellebriteChunkFile(" +
                                       $"Model={ModelType}," +
                                       $"Chunk={Chunk}," +
                                       $"FilePath={FilePath}," +
                                       $"SequenceId={SequenceId})";
}
