/*
 * Decides whether data is a Dbx store by passing it to DbxHelper: a non-null buffer is checked in
 * memory, and otherwise the file named by fileName is checked.
 */
using IXVARO.FileIdentification.Verifiers.FormatHelpers;

namespace IXVARO.FileIdentification.Verifiers
{
    using System.IO;

    internal class DbxVerifier : IFileTypeVerifier
    {
        public FileCategory AssociatedCategory => FileCategory.Dbx;

        public bool Verify(string fileName, byte[] buffer = null)
        {
            try
            {
                return (buffer != null) ? DbxHelper.IsValidStoreStream(buffer) : DbxHelper.IsValidStoreFile(fileName);
            }
            catch (PathTooLongException)
            {
                // A path that is too long counts as not Dbx, while any other exception reaches the
                // caller.
                return false;
            }
        }
    }
}
