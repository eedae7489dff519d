using PriviDor.QuaroVik.FileSystems;

namespace PriviDor.QuaroVik.UfdrDataModel.Interfaces
{
    /// <summary>
    /// Calls a method to descend through the object graph to search for and resolve attachment metadata.
    /// </summary>
    public interface ISupportsAttachments
    {
        /// <summary>
        /// Descends through the object graph to search for and resolve attachment metadata.
        /// </summary>
        /// <param name="ufdr">The UFDR file with metadata.</param>
        void ResolveAttachmentMetadata(UfdrFile ufdr);
    }
}
