using IXVARO.FileIdentification.Verifiers.FormatHelpers;

namespace IXVARO.FileIdentification.Verifiers
{
    /// <summary>
    /// This verifier is used to disambiguate different zip files.
    /// </summary>
    class ZipVerifier : IFileTypeVerifier
    {
        #region Public properties
        public FileCategory AssociatedCategory { get { return FileCategory.Pk; } }
        #endregion

        #region Public methods
        public bool Verify(string fileName, byte[] buffer = null)
        {
            // Only the first four bytes are checked; the archive is not opened.
            return ZipHelper.IsZip(fileName, buffer);
        }
        #endregion
    }
}
