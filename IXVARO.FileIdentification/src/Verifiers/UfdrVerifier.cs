/*
 * Reports the UFDR category for a file or buffer through UfdrHelper, which returns false for data
 * it cannot open as an archive containing report.xml.
 */
using IXVARO.FileIdentification.Verifiers.FormatHelpers;

namespace IXVARO.FileIdentification.Verifiers
{
    /// <summary>
    /// This verifier is used to identify UFDR files.
    /// </summary>
    class UfdrVerifier : IFileTypeVerifier
    {
        #region Public properties
        public FileCategory AssociatedCategory { get { return FileCategory.Ufdr; } }
        #endregion

        #region Public methods
        public bool Verify(string fileName, byte[] buffer = null)
        {
            return UfdrHelper.IsUfdr(fileName, buffer);
        }
        #endregion
    }
}
