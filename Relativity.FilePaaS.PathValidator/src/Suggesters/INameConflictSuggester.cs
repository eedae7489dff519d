/*
 * Declares suggesting a valid FileSharePath from a path and the one PathSegment marked invalid.
 */
using Relativity.FilePaaS.PathValidator.Models;

namespace Relativity.FilePaaS.PathValidator.Suggesters
{
    public interface INameConflictSuggester
    {
        FileSharePath SuggestValid(FileSharePath fileSharePath, PathSegment invalidSegment);
    }
}
