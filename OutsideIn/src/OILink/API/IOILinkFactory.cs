namespace OILink.API
{
    /// <summary>
    /// Creates links to the converter and reports whether it is ready.
    /// </summary>
    public interface IOILinkFactory
    {
        /// <summary>
        /// Gets the status
        /// </summary>
        /// <returns>ready for use</returns>
        OutsideIn.Common.Interface.IOILinkStatus GetStatus();

        /// <summary>
        /// This will check for lib/bin files and verify them
        /// IF Auth isn't null, it will use it, if not it will
        /// return the current content IOILinkError
        /// </summary>
        OutsideIn.Common.Interface.IOILinkStatus Init(IOILinkConfiguration Auth);

        /// <summary>
        /// The IOILink object is the actual Outside In link object
        /// </summary>
        /// <returns>link</returns>
        IOILink GetNewOILink(IOILinkConfiguration Auth);
    }
}
