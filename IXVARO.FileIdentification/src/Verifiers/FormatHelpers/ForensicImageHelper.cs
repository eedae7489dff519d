using System.Text.RegularExpressions;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.FileIdentification.Verifiers.FormatHelpers
{
    static class ForensicImageHelper
    {
        #region Methods
        /// <summary>     
        /// Find the starting file segment depending on the segment file extension.        
        /// </summary>     
        /// <param name="segmentFilename">Splitted file</param>     
        public static string GetStartingFileSegment(string segmentFilename)
        {
            string startingSegmentFilename = string.Empty;
            string fileExtension = FileExtensions.GetFileExtensionSafe(segmentFilename);

            //Evidence File segments
            if (Regex.Match(fileExtension, @"\.[eE][a-zA-Z0-9][a-zA-Z0-9]").Success)
            {
                startingSegmentFilename = (FileExtensions.StripExtension(segmentFilename) + ".e01");
            }
            //Logical Evidence Segmented File
            else if (Regex.Match(fileExtension, @"\.[lL][a-zA-Z0-9][a-zA-Z0-9]").Success)
            {
                startingSegmentFilename = (FileExtensions.StripExtension(segmentFilename) + ".l01");
            }
            //Raw files (first file has extension of .001)
            else if (Regex.Match(fileExtension, @"\.\d{3}$").Success) //Validate with reg ex to verify number after period .something
            {
                startingSegmentFilename = (FileExtensions.StripExtension(segmentFilename) + ".001");
            }
            return startingSegmentFilename;
        }
        #endregion
    }
}
