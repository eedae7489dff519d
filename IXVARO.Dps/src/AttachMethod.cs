namespace IXVARO.Dps
{
    /// <summary>
    /// Describes different ways an attachment can be represented
    /// </summary>
    public enum AttachMethod
    {
        /// <summary>
        /// Values are persisted or compared as integers, so existing numbers must not be
        /// renumbered.
        /// </summary>
        NoAttachment = 0,

        /// <summary>
        /// The attachment is a copy in this container
        /// </summary>
        AttachByValue = 1,

        /// <summary>
        /// The attachment is a pointer (path) to a file located in another place, it will try to resolve it
        /// </summary>
        AttachByReference = 2,

        /// <summary>
        /// The attachment is a pointer (path) to a file located in another place, it will try to resolve it
        /// </summary>
        AttachByReferenceResolve = 3,

        /// <summary>
        /// The attachment is a pointer (path) to a file located in another place, it won't try to resolve it
        /// </summary>
        AttachByReferenceOnly = 4,

        /// <summary>
        /// The attachment is a copy in this container
        /// </summary>
        AttachEmbeddedMessage = 5,

        /// <summary>
        /// Can be used to explain that there is a specific OLE handler for this attachment
        /// </summary>
        AttachOle = 6
    }
}
