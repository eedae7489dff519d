using System;

namespace OILink.API
{
    /// <summary>
    /// Constants shared with the oilink process.
    /// Values are critical since this interacts with Capi.
    /// </summary>
    public class OILinkConstants
    {
        /// <summary>
        /// Maximum number of characters written to the oilink
        /// </summary>
        public const int MAX_STRLEN_PER_ITERATION = 25000; //chars

        //Begin oi_state.h copy of OI_OPTIONDATA_ types

        /// <summary>
        /// If oi_stateDataOutput, oi_stateNotesDataOutput, oi_stateSummaryOutput, oi_stateNoteSummaryOutput or oi_stateMailHeaderOutput
        /// is doing a multiple write with the same pOptionData, OI_OPTIONDATA_APPEND_FLAG must be set.
        /// If OI_OPTIONDATA_APPEND_FLAG is OR'd into pOptionData, the pOptionData string is appended to the
        /// end of the string already written by oi_stateDataOutput, oi_stateNotesDataOutput,
        /// oi_stateSummaryOutput, oi_stateNoteSummaryOutput or oi_stateMailHeaderOutput during previous invocation(s)
        /// Failure to specify OI_OPTIONDATA_APPEND_FLAG when doing multiple writes will result in the
        /// pOptionData string overwriting what was previously there.
        /// </summary>
        public const int OILINK_OPTIONDATA_APPEND_FLAG = 0x8000;//OI_OPTIONDATA_APPEND_FLAG = 32768;
        /// <summary>
        /// This flag is set on the oilink_startOutput callback and only the oilink_startOutput callback
        /// If Incomplete flag is set, that means that your client is not yet able to accept the oilinkcallback
        /// because another callback is being used.  If Incomplete entities are produced, finishoutput must still
        /// be executed to finish the remaining entities without the incompleteness.
        /// If you have eleected to delay the start callback so that the client
        /// has a chance to report to the user the start of export and that means
        /// that the incomplete option is no longer needed.  
        /// </summary>
        public const int OILINK_OPTIONDATA_INCOMPLETE_FLAG = 0x4000;//OI_OPTIONDATA_INCOMPLETE_FLAG = 16384;

        //Begin oi_scc.h copy of SetCurrentConversion and Field defs
        public const int SCCIDTYPE_STRING = 0x00010000; /* Type is string */
        /// <summary>
        /// The option ids below are a base value plus this type bit, e.g. SCCID_MAILHEADERVISIBLE =
        /// 0x127E4 + 0x40000 + 1.
        /// </summary>
        public const int SCCIDTYPE_OPTION = 0x00040000; /* Type is option */
        public const int SCCID_WPMIMEHEADEROUTPUT = (0x127E4 + SCCIDTYPE_OPTION);
        public const int SCCID_MAILHEADERVISIBLE = (0x127E4 + SCCIDTYPE_OPTION + 1);  // c-string
        public const int SCCID_MAILHEADERHIDDEN = (0x127E4 + SCCIDTYPE_OPTION + 2);
        public const int NONSTANDARD_HEADER_ID_BASE = 0;
        public const int NONSTANDARD_HEADER_ID_TOP = 99;   // Max id for reserved header
        /// <summary>
        /// Equals NONSTANDARD_HEADER_ID_TOP, so ids run from 0 to 99 with this count as the limit.
        /// </summary>
        public const int MAX_NONSTANDARD_HEADERS = 99;
        public const int SCCID_DEFAULTPRINTMARGINS = (0x12776 + SCCIDTYPE_OPTION);
            /* Set print margins to OI defined value */
    }
}
