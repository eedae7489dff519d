using IXVARO.FileIdentification.FiEngine;
using System;
using System.IO;

namespace IXVARO.FileIdentification.Verifiers
{
    /// <summary>
    /// This verifier is used to disambiguate different forensic image segment files generically.
    /// </summary>
    class SegmentedFileVerifier : IFileTypeVerifier
    {
        #region Public properties
        public FileCategory AssociatedCategory { get { return FileCategory.ForensicImageSegmentFile; } }
        #endregion

        #region Public methods
        public bool Verify(string fileName, byte[] buffer = null)
        {
            try
            {
                // An extension that matches no segment pattern gives an empty name, and a first
                // segment that is not on disk also ends in false.
                string forensicImageFileSegment = FormatHelpers.ForensicImageHelper.GetStartingFileSegment(fileName);
                if (!string.IsNullOrEmpty(forensicImageFileSegment) && File.Exists(forensicImageFileSegment))
                {
                    // Verify the first segment file is forensic image segment file
                    FiEngine.FiEngine tmpEngine = new FiEngine.FiEngine();
                    // The first segment is identified, not the file passed in, so a later segment
                    // is accepted only when its first segment is a forensic image.
                    tmpEngine.IdentifyFileType(forensicImageFileSegment);

                    FiEngineCategoryMapper categoryMapper = new FiEngineCategoryMapper();
                    FileTypeIdentificationResult result = new FileTypeIdentificationResult {FileType = tmpEngine.FileType};
                    categoryMapper.MapItem(result);

                    if (result.FileCategory.IsForensicImage())
                    {
                        // Input file is a forensic image at this stage since the first forensic image segment was found in the same directory.
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                // Unable to examine the file for whatever reason; the error is not recorded.
            }
            return false;
        }
        #endregion
    }
}
