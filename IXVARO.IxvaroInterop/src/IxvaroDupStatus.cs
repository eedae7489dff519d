namespace IXVARO.IxvaroInterop
{
    /// <summary>
    /// Contains legal values for a document's Dedup status
    /// </summary>
    public class IxvaroDupStatus
    {
        public const string Unknown = "U";
        /// <summary>
        /// The single-letter codes are the stored values of the dedup status, so they must not be
        /// changed.
        /// </summary>
        public const string NoDup = "N";
        public const string Parent = "P";
        public const string Global = "G";
        public const string Custodian = "C";

    }
}
