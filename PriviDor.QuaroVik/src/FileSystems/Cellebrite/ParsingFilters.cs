using System;

namespace PriviDor.QuaroVik.FileSystems.Cellebrite
{
    /// <summary>
    /// Flags enum defining which Cellebrite data types should be parsed during UFDR processing.
    /// Used to filter which sections of the Cellebrite report.xml are extracted and processed.
    /// </summary>
    [Flags]
    public enum ParsingFilters
    {
        /// <summary>
        /// No filters applied.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Parse CallLog entries from Cellebrite Call model type.
        /// Extracts call records including duration, participants, and metadata.
        /// </summary>
        CallLogs = 1,
        
        /// <summary>
        /// Parse Chat conversation data from Cellebrite Chat model type.
        /// Extracts chat conversations and their associated metadata.
        /// </summary>
        Chats = 2,
        
        /// <summary>
        /// Parse InstantMessage data from Cellebrite InstantMessage model type.
        /// Extracts instant message conversations and message content.
        /// </summary>
        InstantMessages = 16,
        
        /// <summary>
        /// Parse NamedContact data from Cellebrite Contact model type where entryType="NamedContact".
        /// Extracts contact information including names, phone numbers, and addresses.
        /// </summary>
        NamedContacts = 32,
        
        /// <summary>
        /// Parse VoiceMail data from Cellebrite Voicemail model type.
        /// Extracts voicemail messages and associated metadata.
        /// </summary>
        VoiceMail = 64,
        
        /// <summary>
        /// Combination of the filter flags: CallLogs | Chats | InstantMessages | VoiceMail.
        /// </summary>
        All = CallLogs | Chats | InstantMessages | VoiceMail
    }
}
