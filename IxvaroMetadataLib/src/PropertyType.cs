using System.Runtime.InteropServices;

namespace IxvaroMetadataLib
{
    /// <summary>
    /// Used to find type of Metadata
    /// </summary>
    [ComVisible(true)]
    [Guid("F50636BF-EA78-4221-B272-B2FB401FB78C")]
    public enum PropertyType
    {
        /// <summary>
        /// Object
        /// </summary>
        Object,

        /// <summary>
        /// Boolean
        /// </summary>
        Boolean,

        /// <summary>
        /// Blob
        /// </summary>
        Blob,

        /// <summary>
        /// DateTime
        /// </summary>
        DateTime,

        /// <summary>
        /// Double
        /// </summary>
        Double,

        /// <summary>
        /// Number
        /// </summary>
        Number,

        /// <summary>
        /// String
        /// </summary>
        String,

        /// <summary>
        /// StringArray
        /// </summary>
        StringArray,

        /// <summary>
        /// ObjectArray
        /// </summary>
        ObjectArray,

        /// <summary>
        /// Other
        /// </summary>
        Other
    }
}
