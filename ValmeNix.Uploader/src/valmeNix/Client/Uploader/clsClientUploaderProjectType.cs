#nullable disable
namespace valmeNix.Client.Uploader
{
    /// <summary>
    /// Values are numbered explicitly and 19 to 21 are skipped, so the numbers, not the order, are
    /// what must stay stable; never reuse a gap or renumber a member. Obsolete members keep their
    /// numbers so stored or transmitted values still map to a name. Zero is UNDEFINED for unset
    /// values.
    /// </summary>
    public enum clsClientUploaderProjectType
    {
        /// <summary>Undefined</summary>
        UNDEFINED = 0,
        /// <summary>New Project</summary>
        NEW_PROJECT = 1,
        /// <summary>Existing Project</summary>
        EXISTING_PROJECT = 2,
        CONTACT_PM = 3,
        /// <summary>UPLOAD PRODUCTIONS</summary>
        LOAD_FILE_ONLY = 4,
        EXPORT = 5,
        /// <summary>FLATTEN</summary>
        FLATTEN_ONLY = 6,
        ECA_ONLY = 7,
        ECA_EXISTING = 8,
        PREVIEW_ONLY = 9,
        POST_IMAGE_EXISTING = 10,
        /// <summary>FT Index Update</summary>
        FT_INDEX_UPDATE = 11,
        /// <summary>Outpost is deprecated</summary>
        [System.Obsolete("Outpost is deprecated")]
        RELATIVITY_LOAD_NEW_MATTER = 12,
        /// <summary>Outpost is deprecated</summary>
        [System.Obsolete("Outpost is deprecated")]
        RELATIVITY_LOAD_EXISTING_MATTER = 13,
        /// <summary>Outpost is deprecated</summary>
        [System.Obsolete("Outpost is deprecated")]
        EXPORT_TO_OUTPOST = 14,
        /// <summary>Indicates export for IXVARO Profile processing engine</summary>
        IXVARO_PROFILE_LOAD_READY_DATA = 15,
        /// <summary>Indicates export for Exp Profiler processing engine</summary>
        EXP_PROFILE_LOAD_READY_DATA = 16,
        /// <summary>Indicates export for Legacy Profiler's Expand agent processing engine</summary>
        LOAD_READY_DATA = 17,
        /// <summary>Explore callbacks are no longer implemented.</summary>
        [System.Obsolete("Explore callbacks are no longer implemented.")]
        EXPLORE_INFO_CALLBACK = 18,
        /// <summary>Image On the Fly</summary>
        IMAGE_ON_THE_FLY = 22,
        ESIA_EXPORT = 23,
        ESIA_SLACK = 24,
        /// <summary>Upload "pure" load files (not load ready data)</summary>
        LOAD_FILES = 25,
        EXPLORE_FINISH = 26,
        LOAD_UFDR = 27,
        QUAROVIK_UFDR = 28,
        QUAROVIK_SLACK = 29,
        QUAROVIK_LOAD_FILE = 30,
        BULK_REDACTION = 31,
        CLOUD_CONNECTOR_M365 = 32,
        CLOUD_CONNECTOR_PURVIEW = 33
    }
}
