using System.Collections.Generic;

namespace IXVARO.IxvaroInterop.Document
{
    /// <summary>
    /// This class is used to compare documents.
    /// </summary>
    public class IxvaroDocumentComparer : IEqualityComparer<ConcreteIxvaroDocument>
    {
        /// <summary>
        /// Determine if two documents are equal.
        /// </summary>
        /// <param name="x">Document 1</param>
        /// <param name="y">Document 2</param>
        /// <returns>If the two files are equal or not</returns>
        public bool Equals(ConcreteIxvaroDocument x, ConcreteIxvaroDocument y)
        {
            // A null document never equals anything, including another null.
            return y != null && x != null && x.EdaId == y.EdaId;
        }

        /// <summary>
        /// Returns a hash code
        /// </summary>
        /// <param name="obj">The Document</param>
        /// <returns>The hash code of the document</returns>
        public int GetHashCode(ConcreteIxvaroDocument obj)
        {
            // A null EdaId hashes to 0, consistent with Equals treating two null EdaIds as equal.
            // Throws if obj itself is null.
            return obj.EdaId.GetHashCode();
        }
    }
}
