using IXVARO.Eda.Models.ReviewProjects.Creation.Standard;
using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
    /// <summary>
    /// Builds the selector that produces the document list a human works through; the case passed
    /// in is expected to be already instantiated and initialized.
    /// </summary>
    internal interface IReviewDocumentSelectorFactory
    {
        /// <summary>
        /// Creates a standard document selector that handles document selection for manual review project creation
        /// </summary>
        /// <param name="edaCase">An instantiated and initialized <see cref="EdaCase"/></param>
        /// <returns>A review document selector that can create the review document list to be worked on by a human</returns>
        IStandardReviewDocumentSelector CreateStandardReviewDocumentSelector(
            IEdaCase edaCase,
            IEdaCaseRepositoryFactory edaCaseRepositoryFactory);
    }
}
