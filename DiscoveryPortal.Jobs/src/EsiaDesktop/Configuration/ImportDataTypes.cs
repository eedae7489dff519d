namespace DiscoveryPortal.Jobs.EsiaDesktop.Configuration
{
    /// <summary>
    /// Represents a listing of supported data sets selected.
    /// </summary>
    public sealed record ImportDataTypes
    {
        /// <summary>
        /// Gets a value indicating whether [chats].
        /// </summary>
        public bool IsChats { get; init; }

        /// <summary>
        /// Gets a value indicating whether [geolocation].
        /// </summary>
        public bool IsGeolocation { get; init; }

        /// <summary>
        /// Gets a value indicating whether [mms].
        /// </summary>
        public bool IsMMS { get; init; }

        /// <summary>
        /// Gets a value indicating whether [SMS].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [SMS]; otherwise, <c>false</c>.
        /// </value>
        public bool IsSMS { get; init; }

        /// <summary>
        /// Gets a value indicating whether CallLog records are imported.
        /// </summary>
        public bool IsCallLog { get; init; }

        /// <summary>
        /// Gets a value indicating whether voicemail records are imported.
        /// </summary>
        public bool IsVoiceMail { get; init; }
    }
}
