/*
 * Estimates how many bytes of a container are done by counting finished documents, treating each
 * document as an equal share of the container size.
 */
namespace IXVARO.Dps.ContainerProgress
{
    public class ContainerCountProgress : IContainerProgress
    {
        private readonly long _chunkSize;

        public ContainerCountProgress(long containerSize, int numDocs)
        {
            // Integer division drops the remainder: a size of 10 over 3 documents gives 3 per
            // document, so 3 finished documents report 9, not 10. Zero documents gives 0.
            _chunkSize = numDocs > 0 ? containerSize/numDocs : 0;
        }

        public int NumDocsCompleted { get; set; }
        public int NumDocsCompletedPreviously { get; set; }

        public long ContainerProcessed => NumDocsCompleted*_chunkSize;
        public long ContainerPreviouslyProcessed => NumDocsCompletedPreviously*_chunkSize;
    }
}
