/*
 * Names two exclusion reasons for review documents: no content and oversized.
 */
namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
    internal enum ReviewDocumentExclusionType
    {
        NoContent,
        Oversized
    }
}
