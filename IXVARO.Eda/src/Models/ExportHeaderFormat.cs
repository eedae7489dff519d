namespace IXVARO.Eda.Models
{
    /// <summary>
    /// Format used to populate the export profile header map records.
    /// 
    /// The Legacy format adds prefixes for CN Review/EDA fields with problematic names (e.g "Page Count");
    /// Standard format populates all export header columns with unprefixed field names retrieved via CN Review/EDA APIs
    /// </summary>
    public enum ExportHeaderFormat
    {
        Legacy,
        Standard,
        // no header map records
        None
    }
}
