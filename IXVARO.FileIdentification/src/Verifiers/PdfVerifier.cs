using VELMELIA.Logging;
using System;
using System.Linq;
using iTextSharp.text.pdf;

namespace IXVARO.FileIdentification.Verifiers
{
    /// <summary>
    /// This verifier is used to disambiguate different generic PDFs from PDF Portfolios (which are just PDFs with
    /// embedded files and generic PDFs).
    /// </summary>
    class PdfVerifier : IFileTypeVerifier
    {
        #region Public properties
        public FileCategory AssociatedCategory { get { return (FileCategory.PdfPortfolio); } }
        #endregion

        #region Public methods
        /// <summary>
        /// Any exception while opening or inspecting the PDF makes the file count as not a
        /// portfolio, so encrypted or damaged PDFs return false.
        /// </summary>
        public bool Verify(string fileName, byte[] buffer = null)
        {
            try
            {
                return (FormatHelpers.PdfHelper.IsPortfolio(fileName, buffer));
            }
            catch (Exception)
            {
                // Unable to examine the PDF for whatever reason; the error is not recorded and the file is not a portfolio.
            }
            return false;
        }
        #endregion
    }
}
