/*
 * Estimates how many bytes of a container are done from the byte size of finished documents,
 * scaled by the ratio of container size to total document size.
 */
namespace IXVARO.Dps.ContainerProgress
{
    public class ContainerSizeProgress : IContainerProgress
    {
        private readonly long _totalDocumentSize;
        private readonly long _containerSize;

        public ContainerSizeProgress(long containerSize, long totalDocumentSize)
        {
            _containerSize = containerSize;
            _totalDocumentSize = totalDocumentSize;
        }

        public long TotalSizeCompleted { get; set; }
        public long TotalSizeCompletedPreviously { get; set; }

        /// <summary>
        /// Example: a container of 1000, documents totalling 400 and 100 done gives 1000 × 0.25 =
        /// 250; the cast truncates any fraction. A zero total returns 0 instead of dividing by
        /// zero.
        /// </summary>
        public long ContainerProcessed => _totalDocumentSize > 0 ? (long) (_containerSize*(TotalSizeCompleted/(double) _totalDocumentSize)) : 0;
        public long ContainerPreviouslyProcessed => _totalDocumentSize > 0 ? (long) (_containerSize*(TotalSizeCompletedPreviously/(double) _totalDocumentSize)) : 0;
    }
}
