/*
 * Declares suggesting a valid FileSharePath from a path and the PathValidationResult from checking
 * it.
 */
using Relativity.FilePaaS.PathValidator.Models;

namespace Relativity.FilePaaS.PathValidator.Suggesters
{
    public interface IPathSuggester
    {
        FileSharePath SuggestValid(FileSharePath fileSharePath, PathValidationResult validationResult);
    }
}
