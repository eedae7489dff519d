using PriviDor.QuaroVik.FileSystems.Cellebrite;

namespace PriviDor.QuaroVik.FileSystems.Interfaces
{
    /// <summary>
    /// Interface for models that are extracted from a chunk.
    /// Maintains backward compatible offset tracking.
    /// </summary>
    public interface ISupportChunkOffsets
    {
        /// <summary>
        /// Marks the offset of the item as it was originally found in the UFD/UFDX File.
        /// </summary>
        ulong UfdrItemOffset { get; }

        /// <summary>
        /// The named chunk in a 'Cellebrite Chunk' from which the item was extracted.
        /// </summary>
        string ChunkName { get; } 

        /// <summary>
        /// Marks the offset of the item as it was extracted from a chunk defined by ChunkName.
        /// </summary>
        ulong ChunkItemOffset { get; }

        /// <summary>
        /// Sets the offset of an item in the chunk XML file.
        /// </summary>
        /// <param name="chunk">The chunk to read the offset from.</param>
        /// <param name="currentItemOffsetInChunk">The current item offset in the model type chunk.</param>
        /// <returns>The offset to the item that was derived and set.</returns>
        ulong SetChunkOffset(CellebriteChunkFile chunk, ulong currentItemOffsetInChunk);
    }
}
