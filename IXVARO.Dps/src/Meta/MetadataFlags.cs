namespace IXVARO.Dps.Meta
{
    /// <summary>
    /// Options passed to each metadata extractor. ExifMeta returns without extracting when
    /// ExifMetadata is false.
    /// </summary>
    public class MetadataFlags
    {
        #region Properties
        public bool CheckForImages { get; set; }
        /// <summary>
        /// To extract Custom metadata added by the user type. 
        /// </summary>
        public bool CustomMetadataforOfficeFiles { get; set; }

        public bool CustomMetadataforPdf { get; set; }

        public bool ExifMetadata { get; set; }

        public bool ExtendedMetadata { get; set; }
        #endregion

        #region Constructors
        public MetadataFlags()
        {

        }
        #endregion

    }
}
