using Relativity.FilePaaS.PathValidator.Models;

namespace Relativity.FilePaaS.PathValidator
{
    /// <summary>
    /// Adds overloads that take a raw string and a Windows flag instead of a FileSharePath.
    /// </summary>
    public interface ICompositePathValidator : IPathValidator
    {
        /// <summary>
        /// Validates path and throws an exception if the path is not valid.
        /// </summary>
        /// <param name="path">Path to validate.</param>
        /// <param name="isWindowsPath">Indicates if path is a path in Windows OS.</param>
        void Validate(string path, bool isWindowsPath = false);

        /// <summary>
        /// Tries to validate path.
        /// </summary>
        /// <param name="path">Path to validate.</param>
        /// <param name="isWindowsPath">Indicates if path is a path in Windows OS.</param>
        /// <returns>Result of the validation of the given path.</returns>
        PathValidationResult TryValidate(string path, bool isWindowsPath = false);
    }
}
