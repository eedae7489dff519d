/*
 * Describes a file format by id, description, MIME type and recommended extension.
 */
namespace OutsideIn.Common.Interface
{
    public interface IFileFormat
    {
        string GetDescription();

        int GetId();

        string GetMimeType();

        string GetRecommendedExtension();
    }
}
