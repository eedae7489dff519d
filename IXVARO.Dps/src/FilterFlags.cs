using System;

namespace IXVARO.Dps
{
    /// <summary>
    /// Individual filters a file may be tested through.
    /// </summary>
    [Flags]
    public enum FilterFlags
    {
        None = 0,

        /// <summary>
        /// This filter represents the list of extensions being processes.  Recall that a item can have multiple
        /// extensions (ex. docx, doc, xls, xlb).
        /// </summary>
        FileType = 1,

        /// <summary>
        /// NIST file filter
        /// </summary>
        DeNist = 2,

        /// <summary>
        /// Duplicate/Suppressed file (already in the Document tree, based on hash value or MailHash value)
        /// </summary>
        Duplicate = 4,

        /// <summary>
        /// List of valid or invalid domain names filtering
        /// </summary>
        Domain = 8,

        /// <summary>
        /// Date received filter (for emails) - Filter for email files only.  There a 2 fields inside an email
        /// that relevant for this.  One is arrival date the other is received date.  They are usually different values.  If both
        /// values exist, only the received date is hashed.  If only one value exists, it gets hashed.
        /// </summary>
        DateRange = 16,

        /// <summary>
        /// Bit value 32; each flag needs its own power of two so combinations stay distinct.
        /// </summary>
        Extension = 32,

        /// <summary>
        /// Bit value 64.
        /// </summary>
        CustomFileHash = 64,

        /// <summary>
        /// Culled by the engine (IXVARO.Eda): no text is extracted.
        /// </summary>
        Culling = 128,

        /// <summary>
        /// Marked by the engine (IXVARO.Eda) as needing an unsupported application: no text is extracted.
        /// </summary>
        UnsupportedAppCall = 256
    }
}
