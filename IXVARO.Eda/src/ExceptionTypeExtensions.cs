/*
 * Classifies exception types in two independent ways. Whether a type may be reprocessed is decided
 * by membership in a fixed list, and its severity category is decided by a switch. Neither answer
 * depends on the other: ProcessException is both reprocessable and Critical, while ProcessError is
 * Critical but not in the list. Unknown, which MapExceptionType returns when no rule matches, is
 * not reprocessable and maps to Critical.
 */
using IXVARO.EdaData;
using System;
using System.Linq;

namespace IXVARO.Eda
{
    /// <summary>
    /// A collection of exception extension methods.
    /// </summary>
    public static class ExceptionTypeExtensions
    {
        /// <summary>
        /// Converted from ImportExceptions.CanBeReprocessed.
        /// </summary>
        private static readonly EdaExceptionType[] CanBeReProcessed = new EdaExceptionType[]
                                                                    {
                                                                        EdaExceptionType.AttachmentAddressesFailed, // 19
                                                                        EdaExceptionType.CullingFailed, // 6
                                                                        EdaExceptionType.NsrlHashingFailed,  // 2
                                                                        EdaExceptionType.ExtractingArchiveFailed,  // 9
                                                                        EdaExceptionType.ImageCleanupFailed,   // 10
                                                                        EdaExceptionType.ParseEmailFailed, // 12
                                                                        EdaExceptionType.DtSearchIndexingFailed, //31
                                                                        EdaExceptionType.IntelIndexingFailed,  //32
                                                                        EdaExceptionType.ExtractingForensicImageFailed, // 15
                                                                        EdaExceptionType.ExtractingZipPasswordProtected, // 17
                                                                        EdaExceptionType.ExtractingSevenZipPasswordProtected, // 21
                                                                        EdaExceptionType.ExtractingForensicImagePasswordProtected, // 23
                                                                        EdaExceptionType.ExtractingLogicalForensicImagePasswordProtected, // 35
                                                                        EdaExceptionType.ProcessException, // 1
                                                                        EdaExceptionType.ParseMailLogFailed, // 27
                                                                        EdaExceptionType.ExtractingArchiveFailedMessage, // 36
                                                                        EdaExceptionType.ImagingFailed,  // 4
                                                                        EdaExceptionType.ExtractingSevenZipFailed, // 16
                                                                        EdaExceptionType.ExtractingSevenZipWasCorruptedOrInvalid, // 20
                                                                        EdaExceptionType.DtSearchImportFailed, // 14
                                                                        EdaExceptionType.FileImportFailed, // 5
                                                                        EdaExceptionType.IncludesFoldersFailed, // 18
                                                                        EdaExceptionType.AdditionalMetadataFieldsImportFailed, // 34
                                                                        EdaExceptionType.UnsupportedUnicodePstMessagage // 39
                                                                    }; 
        /// <summary>
        /// Determines whether this ExceptionType is flagged as reprocessable.
        /// </summary>
        /// <param name="exceptionType">ExceptionType.</param>
        /// <returns></returns>
        public static bool IsReprocessable(this EdaExceptionType exceptionType)
        {
            // Contains scans the static array linearly, so the answer is true only for the listed
            // types. Their order in the array does not matter. An enum member that is not in the
            // array, including any added later, counts as not reprocessable until it is listed.
            return CanBeReProcessed.Contains(exceptionType);
        }

        /// <summary>
        /// Gets the SourceException Category for this exception type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static ExceptionCategoryType ToExceptionCategoryType(this EdaExceptionType type)
        {
            // The switch names only the Critical and Info types. Every other value, including any
            // later enum member, falls to default and becomes Error.
            switch (type)
            {
                // Six types are Critical, Unknown among them, so an exception whose type could not
                // be determined is never lowered to Error or Info.
                case EdaExceptionType.Unknown:
                case EdaExceptionType.ProcessError:
                case EdaExceptionType.ConfigurationError:
                case EdaExceptionType.ProcessException:
                case EdaExceptionType.AgentError:
                case EdaExceptionType.AgentException:
                    return ExceptionCategoryType.Critical;
                // These six types are reported as Info. For example, FileNotFound and
                // DuplicateFieldNames do not count as Error.
                case EdaExceptionType.FileNotFound:
                case EdaExceptionType.FileReadFailed:
                case EdaExceptionType.InvalidMetadata:
                case EdaExceptionType.AttachmentsRemaining:
                case EdaExceptionType.DuplicateFieldNames:
                case EdaExceptionType.DuplicateRelativityFileNames:
                    return ExceptionCategoryType.Info;
                // Examples of the default: CullingFailed and ImagingFailed, both in the
                // reprocessable list, map to Error, and so does ParseEmailFailed.
                default:
                    return ExceptionCategoryType.Error;
            }
        }

    }
}
