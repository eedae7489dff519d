/*
 * Holds a file index and a starting file index, both fixed at construction.
 */
namespace Production.Imaging.Models
{
    internal class ImageMetadata
    {
        public int StartingFileIndex { get; }
        public int FileIndex { get; }

        public ImageMetadata(int fileIndex, int startingFileIndex)
        {
            FileIndex = fileIndex;
            StartingFileIndex = startingFileIndex;
        }
    }
}
