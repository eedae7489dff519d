namespace IXVARO.Dps.FormatHelpers
{
    /// <summary>
    ///     A list of most commonly used streams and storages for OLE embedded objects.
    ///     This is a partial list, it doesn't include OLE Presentation namespaces since they can have
    ///     numbered suffixes (because there can be more than one presentation aspect in a single object).
    /// </summary>
    public static class CommonOleStreams
    {
        /// <summary>
        /// Stream names start with a control character, as OLE uses for reserved streams.
        /// </summary>
        public const string Ole10Native = "\x01OLE10NATIVE";
        public const string CompObj = "\u0001COMPOBJ";
        public const string PdfContents = "CONTENTS";
        public const string MailStream = "\x03MAILSTREAM";
        /// <summary>
        /// The leading unicode escape is four hex digits long, so the string starts with U+0002
        /// followed by OLEPRES, the name without its numbered suffix.
        /// </summary>
        public const string OlePres = "\u0002OLEPRES";
    }

    /// <summary>
    ///     This is a partial list of uncommonly used streams and storages that may appear in
    ///     embedded OLE objects.
    /// </summary>
    public static class UncommonOleStreams
    {
        public const string PowerPointDocument = "PowerPoint Document";
    }
}
