using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Email.Mapi;
using Data.Wrangler.API.Enums;
using VELMELIA.Logging;


namespace Data.Wrangler.API.Common
{
    public static class ApiUtilities
    {
        #region Public Fields

        public static string CsvReportFileExtension = ".csv";
        public static string DataWranglerFilterTemplateFileExtension = ".dwft";
        public static string DataWranglerRunDataFileExtension = ".dwrd";
        /// <summary>
        /// 1024^3 = 1073741824 still fits in an int; one more factor of 1024 would overflow.
        /// </summary>
        public static int OneGigabyte = 1024 * 1024 * 1024;
        public static int OneKilobyte = 1024;
        public static int OneMegabyte = 1024 * 1024;
        public static string PdfReportFileExtension = ".pdf";
        public static string TextReportFileExtension = ".txt";

        #endregion Public Fields

        #region Public Methods

        #region Extension methods to expand System classes

        /// <summary>
        ///     Returns a long file path.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns>A string.</returns>
        public static string AddLongPath(this string s)
        {
            if (s == null)
            {
                return string.Empty;
            }

            // Remove any existing extended-length path syntax first.
            string pathToExtend = s.RemoveLongPath();

            const string normalPrefix = @"\\";
            const string longPrefix = @"\\?\";
            const string longUncPrefix = @"\\?\UNC\";

            // Anything not starting with two backslashes, including relative paths, gets the plain
            // prefix.
            if (!pathToExtend.StartsWith(normalPrefix))
            {
                return longPrefix + pathToExtend;
            }

            // UNC path needs a greater prefix - http://blogs.msdn.com/b/bclteam/archive/2007/02/13/long-paths-in-net-part-1-of-3-kim-hamilton.aspx
            // See the third bullet point on that page for discussion.
            return longUncPrefix + pathToExtend.Substring(2);
        }

        /// <summary>
        ///     Determines whether a directory path of any length exists, without throwing an exception.
        /// </summary>
        /// <param name="directoryPath">The directory path.</param>
        /// <returns>
        ///     <c>true</c> if the input path exists; otherwise <c>false</c>.
        /// </returns>
        /// <remarks>An interesting call for debugging.</remarks>
        public static bool DirectoryExists(this string directoryPath)
        {
            // The first line ordinarily catches most of the cases.
            bool directoryExists = Directory.Exists(directoryPath);
            if (directoryExists)
            {
                return true;
            }

            // Explore in more detail.
            Log.Debug($"Directory.Exists() is false for the directory path '{directoryPath}'. Running additional tests to " +
                      "check for path existence.");

            try
            {
                // A missing path gives a 1601 year rather than an exception.
                DateTime creationTime = Directory.GetCreationTimeUtc(directoryPath);

                // If creationTime equals 1601, then there is no true stat on the directory, because the CreationTime method defaults to 1601.
                // https://msdn.microsoft.com/en-us/library/system.io.directory.getcreationtime.aspx
                directoryExists = (creationTime.Year != 1601);

                Log.Debug($"CreationTime property of the directory path '{directoryPath}' is {creationTime}. Path existence is {directoryExists}.");

                return directoryExists;
            }
            // ReSharper disable once EmptyGeneralCatchClause - Don't want to throw here!
            catch (UnauthorizedAccessException)
            {
                Log.Debug("Directory.GetCreationTime() threw an UnauthorizedAccessException for the directory path " +
                          $"'{directoryPath}'. Path exists.");

                return true;
            }
            catch (Exception e)
            {
                Log.Debug($"Directory.GetCreationTime() threw a {e.GetType()} for the directory path '{directoryPath}'." +
                          " Path does not exist, or is not accessible.");

                return false;
            }
        }

        /// <summary>
        ///     Determines whether a file path of any length exists, without throwing an exception.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>
        ///     <c>true</c> if the input path exists; otherwise <c>false</c>.
        /// </returns>
        /// <remarks>An interesting call for debugging.</remarks>
        public static bool FileExists(this string filePath)
        {
            // The first line ordinarily catches most of the cases.
            bool fileExists = File.Exists(filePath);
            if (fileExists)
            {
                return true;
            }

            // Explore in more detail.
            Log.Debug($"File.Exists() is false for the file path '{filePath}'. Running additional tests to check" +
                      " for path existence.");

            try
            {
                DateTime creationTime = File.GetCreationTimeUtc(filePath);

                // If creationTime equals 1601, then there is no true stat on the directory, because the CreationTime method defaults to 1601.
                // https://msdn.microsoft.com/en-us/library/system.io.directory.getcreationtime.aspx
                fileExists = (creationTime.Year != 1601);

                Log.Debug($"CreationTime property of the file path '{filePath}' is {creationTime}. Path existence is {fileExists}.");

                return fileExists;
            }
            // ReSharper disable once EmptyGeneralCatchClause - Don't want to throw here!
            catch (UnauthorizedAccessException)
            {
                Log.Debug("Directory.GetCreationTime() threw an UnauthorizedAccessException for the file path " +
                          $"'{filePath}'. Path exists.");

                return true;
            }
            catch (Exception e)
            {
                Log.Debug($"Directory.GetCreationTime() threw a {e.GetType()} for the file path '{filePath}'." +
                          " Path does not exist, or is not accessible.");

                return false;
            }
        }

        /// <summary>
        /// Example: 1610612736 bytes gives 1.5.
        /// </summary>
        public static double InGigabytes(this long sizeInBytes)
        {
            return (double)sizeInBytes / OneGigabyte;
        }

        public static double InKilobytes(this long sizeInBytes)
        {
            return (double)sizeInBytes / OneKilobyte;
        }

        public static double InMegabytes(this long sizeInBytes)
        {
            return (double)sizeInBytes / OneMegabyte;
        }

        /// <summary>
        /// Throws on a null name; an empty name is valid because All holds on no characters.
        /// </summary>
        public static bool IsValidFileName(this string fileName)
        {
            IList<char> badCharacters = Path.GetInvalidFileNameChars().ToList();

            return fileName.All(c => !badCharacters.Contains(c));
        }

        /// <summary>
        ///     Returns a short file path.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns>A string.</returns>
        public static string RemoveLongPath(this string s)
        {
            if (s == null)
            {
                return string.Empty;
            }

            const string longPrefix = @"\\?\";
            const string longUncPrefix = @"\\?\UNC\";

            if (s.StartsWith(longUncPrefix))
            {
                // Correct a UNC path.
                return (@"\\" + s.Substring(longUncPrefix.Length));
            }

            return s.StartsWith(longPrefix) ? s.Substring(longPrefix.Length) : s;
        }

        /// <summary>
        ///     Gets a size value in a string with appropriate units.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns>A <see cref="string" />.</returns>
        public static string SizeInAppropriateUnits(this long size)
        {
            if ((double)size / OneKilobyte < 0.5)
            {
                return $"{size:N0} bytes";
            }

            if ((double)size / OneMegabyte < 0.5)
            {
                return $"{((double)size / OneKilobyte):N2} KB";
            }

            return (double)size / OneGigabyte < 0.5
                ? $"{((double)size / OneMegabyte):N2} MB"
                : $"{((double)size / OneGigabyte):N2} GB";
        }

        /// <summary>
        /// Case-insensitive. Unknown text gives Invalid. Numeric strings also parse, even ones that
        /// match no member.
        /// </summary>
        public static Filetype StringToFiletype(this string filetypeString)
        {
            if (!Enum.TryParse(filetypeString, true, out Filetype filetype))
            {
                return Filetype.Invalid;
            }

            return filetype;
        }

        /// <summary>
        /// Lowercases the whole path, and replaces every ".pst", including any found in folder
        /// names.
        /// </summary>
        public static string ToPstLogFilePath(this string pstFilePath)
        {
            return pstFilePath.ToLowerInvariant().Replace(".pst", ".log");
        }

        /// <summary>
        /// Same rules as ToPstLogFilePath. Example: C:\A.PST becomes c:\a.bak.pst.
        /// </summary>
        public static string ToScanPstBackupFilePath(this string pstFilePath)
        {
            return pstFilePath.ToLowerInvariant().Replace(".pst", ".bak.pst");
        }

        /// <summary>
        ///     Returns the type string.
        /// </summary>
        /// <param name="filetype">The <see cref="Filetype" />.</param>
        /// <returns>A string.</returns>
        public static string TypeString(this Filetype filetype)
        {
            return filetype.ToString().Replace('_', ' ');
        }

        /// <summary>
        /// Reverses TypeString, which turns "Microsoft Word" into Microsoft_Word.
        /// </summary>
        public static Filetype TypeStringToFiletype(this string typeString)
        {
            return typeString.Replace(' ', '_').StringToFiletype();
        }

        #endregion Extension methods to expand System classes

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// Negative or zero requests mean one thread per processor, and the result is capped at
        /// maximumNeeded. Example: 8 cores, requested 0, needed 3 gives 3. A maximumNeeded of 0
        /// gives 0.
        /// </summary>
        internal static int GetThreadCountForParallelActivity(int threadsRequested, int maximumNeeded)
        {
            var maxPossible = Environment.ProcessorCount;
            threadsRequested = Math.Max(0, threadsRequested);
            var threadsToUse = Math.Min(threadsRequested == 0 ? maxPossible : threadsRequested, maximumNeeded);
            return threadsToUse;
        }

        /// <summary>
        /// Removes OLE attachments in place and returns how many were removed.
        /// </summary>
        internal static int RemoveEmbeddedOleAttachments(MapiMessage message)
        {
            var attachments = message.Attachments;
            var count = attachments.Count;
            var removalCount = 0;

            // Walks backwards so RemoveAt does not shift the indexes still to be visited.
            for (var i = count - 1; i >= 0; i--)
            {
                if (GetAttachMethod(attachments[i]) != AttachMethod.AttachOle)
                {
                    continue;
                }

                attachments.RemoveAt(i);
                removalCount++;
            }

            return removalCount;
        }

        /// <summary>
        /// A null value gives an empty stream.
        /// </summary>
        internal static Stream ToStream(this string value, Encoding enc)
        {
            return new MemoryStream(enc.GetBytes(value ?? string.Empty));
        }

        #endregion Internal Methods

        #region Private Methods

        private static AttachMethod GetAttachMethod(MapiPropertyContainer attachment)
        {
            // An attachment without the method property is treated as having none, so it is never
            // removed.
            if (!attachment.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_METHOD))
            {
                return AttachMethod.NoAttachment;
            }

            return (AttachMethod)attachment.Properties[MapiPropertyTag.PR_ATTACH_METHOD].GetShort();
        }

        #endregion Private Methods
    }
}
