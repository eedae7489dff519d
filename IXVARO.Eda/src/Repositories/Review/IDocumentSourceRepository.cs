/*
 * Per review, stores document source ids of one DocumentSourceTypes kind and lists or deletes
 * them. It also fetches source info for many reviews at once.
 */
using System.Collections.Generic;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Repositories.Review
{
    internal interface IDocumentSourceRepository : ICaseRepository
    {
        void Create(int reviewId, DocumentSourceTypes documentSourceType, IEnumerable<int> documentSourceIds);

        void DeleteAll(int reviewId);

        IEnumerable<int> GetAll(int reviewId);

        ICollection<DocumentSourceInfoObject> GetDocumentSourceInfos(IEnumerable<int> reviewIds);
    }
}
