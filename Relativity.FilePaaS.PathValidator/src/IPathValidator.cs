/*
 * Declares two ways to check a FileSharePath: Validate returns nothing, and TryValidate returns a
 * PathValidationResult.
 */
using Relativity.FilePaaS.PathValidator.Models;

namespace Relativity.FilePaaS.PathValidator
{
    public interface IPathValidator
    {
        void Validate(FileSharePath fileSharePath);

        PathValidationResult TryValidate(FileSharePath fileSharePath);
    }
}
