namespace PriviDor.QuaroVik.FileSystems.Interfaces
{
    /// <summary>
    /// Shared interface for models that have Cellebrite ModelId and ModelCommunicationType
    /// </summary>
    public interface ICellebriteModelIdentifier
    {
        /// <summary>
        /// The Cellebrite ModelId
        /// </summary>
        string ModelId { get; }
        
        /// <summary>
        /// The Cellebrite ModelCommunicationType
        /// </summary>
        string ModelCommunicationType { get; }
    }
}
