/*
 * Review access: an authentication URL, a workflow flag, project fields, and loading or saving
 * field lists, with saving returning the file size as an out value.
 */
namespace DiscoveryPortal.Domain.Review;

public interface IReviewRepository
{
    string AuthenticationUrl { get; }
    bool AddQuaroVikToLANROZOWorkflow { get; }
    IReadOnlyCollection<ReviewProjectField> GetFieldsForProject(int projectId = default);
    IReadOnlyCollection<ReviewFieldType> GetSavedFieldsList(string reviewFieldsFilePath);
    string SaveReviewFields(IReadOnlyCollection<ReviewFieldType> reviewFieldsList, string reviewFieldsFilePath, out long reviewFieldsFileSize);
}
