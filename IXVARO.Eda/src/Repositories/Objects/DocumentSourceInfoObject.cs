/*
 * Holds a document source's type, name and ID with its review's ID; setters are internal to the
 * assembly.
 */
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Repositories.Objects
{
    internal class DocumentSourceInfoObject
    {
        public DocumentSourceInfoObject()
        {
        }

        public DocumentSourceTypes DocumentSourceType { get; internal set; }

        public string Name { get; internal set; }

        public int ReviewId { get; internal set; }
        public int DocumentSourceId { get; internal set; }
    }
}
