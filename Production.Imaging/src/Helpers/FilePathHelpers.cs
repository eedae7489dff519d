using System;
using System.IO;

namespace Production.Imaging.Helpers
{
    internal class FilePathHelpers
    {
        /// <summary>
        /// GetFileExtension attempts to get and return the extension of a file based off it's path. 
        /// It always returns the extension in lower case and trims the '.' 
        /// It will throw exceptions if no extension is found or no file is found passed
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetFileExtension(string filePath)
        {
            var ext = Path.GetExtension(filePath);
            if (string.IsNullOrWhiteSpace(ext))
            {
                throw new Exception("Invalid Source File Extension");
            }

            // Returns the extension without its dot and in lower case, so "scan.TIF" gives "tif".
            // A path with no extension throws.
            return ext.Trim('.').ToLower();
        }
    }
}
