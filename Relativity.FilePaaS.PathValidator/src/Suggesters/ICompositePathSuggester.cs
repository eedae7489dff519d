/*
 * Declares getting a suggested valid FileSharePath, and another one when the previous suggestion
 * is already taken.
 */
using Relativity.FilePaaS.PathValidator.Models;

namespace Relativity.FilePaaS.PathValidator.Suggesters
{
    public interface ICompositePathSuggester
    {
        FileSharePath SuggestValid(FileSharePath fileSharePath);

        FileSharePath SuggestNewWhenPreviousAlreadyTaken(FileSharePath previousSuggestion);
    }
}
