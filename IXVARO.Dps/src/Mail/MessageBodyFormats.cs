namespace IXVARO.Dps.Mail
{
    /// <summary>
    /// The message body format.
    /// </summary>
    public enum MessageBodyFormats
    {
        /// <summary>
        /// Zero is Unknown, so an unset format reads as Unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Plain text.
        /// </summary>
        Text = 1,

        /// <summary>
        /// HTML text.
        /// </summary>
        Html = 2,

        /// <summary>
        /// RTF text.
        /// </summary>
        Rtf = 3
    }
}
