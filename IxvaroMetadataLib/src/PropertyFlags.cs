using System;
using System.Runtime.InteropServices;

namespace IxvaroMetadataLib
{
    /// <summary>
    /// Enum that contains values that specify characteristics of document property.
    /// </summary>
    [ComVisible(true)]
    [Guid("4B1802CF-FE55-4640-B716-1DCA69AFF0CB")]
    [Flags]
    public enum PropertyFlags
    {
        /// <summary>
        /// These flags are for internal use only and should not be used in client code.
        /// </summary>
        DEFAULT_PROPERTIES = 0x00,

        /// <summary>
        /// Indicates that standard document properties should be extracted from the document.
        /// </summary>
        STANDARD_PROPERTIES = 0x01,

        /// <summary>
        /// Indicates that custom document properties should be extracted from the document.
        /// </summary>
        CUSTOM_OFFICE_PROPERTIES = 0x02,

        /// <summary>
        ///  Indicates that custom PDF document properties should be extracted from a PDF document.
        /// </summary>
        CUSTOM_PDF_PROPERTIES = 0x04,

        /// <summary>
        ///  Indicates that the track changes should be detected from a document.
        /// </summary>
        DETECT_TRACK_CHANGES = 0x08,
        
        /// <summary>
        ///  Indicates that hidden rows and columns should be detected from the document.
        /// </summary>
        DETECT_HIDDEN_ROWCOL = 0x10,
        
        /// <summary>
        ///  Indicates that the hidden worksheet should be detected from the document.
        /// </summary>
        DETECT_HIDDEN_SHEET = 0x20,

        /// <summary>
        ///  Indicates that comments should be detected from a document.
        /// </summary>
        DETECT_COMMENTS = 0x40,

        /// <summary>
        ///  Indicates that hidden slides should be detected from the document.
        /// </summary>
        DETECT_HIDDEN_SLIDES = 0x80,

        /// <summary>
        ///  Indicates that slide notes should be detected from the document.
        /// </summary>
        DETECT_SPEAKER_NOTES = 0x100
    }
}
