/*
 * Lists report identifiers, each carrying a Description attribute that holds its display name. No
 * member has an explicit value, so the numbering runs from Undefined as 0 up to ImportReport as
 * 13. Inserting or reordering members shifts every later number.
 */
using System.ComponentModel;

namespace IXVARO.Eda.Reports
{
    /// <summary>
    /// the numeric values for each have been ported from Iris for immediate comprehension relevant to prior/newer tech
    /// </summary>
    public enum ReportIDs
    {
        [Description("Undefined")]
        Undefined,
        [Description("File Type Summary")]
        FileTypeSummary,
        [Description("Top 25 File Types")]
        Top25FileTypes,
        [Description("Filter Summary")]
        FilterSummary,
        [Description("Filtered Documents")]
        FilteredDocuments,
        [Description("Exception Report")]
        ExceptionReport,
        [Description("Document Timeline")]
        DocumentTimeline,
        [Description("Language Identification Summary")]
        LanguageIDSummary,
        [Description("Search Report")]
        SearchReport,
        [Description("Export Report")]
        ExportReport,
        [Description("Export Inclusion Log")]
        ExportInclusionLog,
        [Description("Export Exclusion Log")]
        ExportExclusionLog,
        /// <summary>
        /// The member name AuditLog differs from its description, User Audit Log.
        /// </summary>
        [Description("User Audit Log")]
        AuditLog,
        [Description("Import Report")]
        ImportReport
    }
}
