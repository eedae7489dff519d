/*
 * Converts exception types both ways between the EDA data enum and the contract enum.
 * ExceptionManager uses FromEdaExceptionType for CountsByType keys and ToEdaExceptionType for
 * filter types. The two switches list the same 36 pairs, each the inverse of the other, so a
 * listed value survives a round trip unchanged. Any value not listed falls to Unknown on either
 * side, so a new enum member must be added to both switches.
 */
using EdaIntegrationContract.Exceptions;

namespace Ixvaro.EdaIntegration.Exceptions
{
    static class ExceptionTypeExtensions
    {
        /// <summary>
        /// Used when turning model results into contract values. Several names differ between the
        /// two enums, so the mapping must be read pair by pair rather than matched by name.
        /// </summary>
        internal static ExceptionType FromEdaExceptionType(this IXVARO.EdaData.EdaExceptionType edaType)
        {
            switch (edaType)
            {
                // Example of a renamed pair: EmailDuplicate becomes AttachmentItemConflict, and
                // ToEdaExceptionType maps AttachmentItemConflict back to EmailDuplicate.
                case IXVARO.EdaData.EdaExceptionType.EmailDuplicate:
                    return ExceptionType.AttachmentItemConflict;
                case IXVARO.EdaData.EdaExceptionType.ControlUndefinedInTemplate:
                    return ExceptionType.ConflictingControl;
                // ExcelTemplateMappingException maps to ConflictingTemplate, while
                // PdfTemplateMappingException further down keeps its own name on both sides.
                case IXVARO.EdaData.EdaExceptionType.ExcelTemplateMappingException:
                    return ExceptionType.ConflictingTemplate;
                // UnsupportedObjectType and ConversionError are paired in both switches, so a
                // ConversionError filter queries UnsupportedObjectType.
                case IXVARO.EdaData.EdaExceptionType.UnsupportedObjectType:
                    return ExceptionType.ConversionError;
                // AttachmentOnProtectedDocument and EncryptedDocument form another pair whose
                // names differ.
                case IXVARO.EdaData.EdaExceptionType.AttachmentOnProtectedDocument:
                    return ExceptionType.EncryptedDocument;
                case IXVARO.EdaData.EdaExceptionType.EmptyControlWithoutTemplate:
                    return ExceptionType.EmptyControlWithoutTemplate;
                // GroupedNatives and Grouping, and below ItemCountLimitExceeded and
                // ItemCountLimit, are paired by the code, not by name.
                case IXVARO.EdaData.EdaExceptionType.GroupedNatives:
                    return ExceptionType.Grouping;
                case IXVARO.EdaData.EdaExceptionType.ImageNotAvailable:
                    return ExceptionType.ImageNotAvailable;
                case IXVARO.EdaData.EdaExceptionType.ItemCountLimitExceeded:
                    return ExceptionType.ItemCountLimit;
                case IXVARO.EdaData.EdaExceptionType.ConversionLockTimeout:
                    return ExceptionType.ConversionLockTimeout;
                case IXVARO.EdaData.EdaExceptionType.MsgParseOutPath:
                    return ExceptionType.MsgParseOutPath;
                case IXVARO.EdaData.EdaExceptionType.NativeFileNotFound:
                    return ExceptionType.NativeFileNotFound;
                case IXVARO.EdaData.EdaExceptionType.NativeFailToJoinStream:
                    return ExceptionType.NativeFailToJoinStream;
                case IXVARO.EdaData.EdaExceptionType.RollbackFailed:
                    return ExceptionType.RollbackFailed;
                // MailMergeException maps to MailMerge, dropping the suffix; ToEdaExceptionType
                // adds it back.
                case IXVARO.EdaData.EdaExceptionType.MailMergeException:
                    return ExceptionType.MailMerge;
                case IXVARO.EdaData.EdaExceptionType.PdfTemplateMappingException:
                    return ExceptionType.PdfTemplateMappingException;
                case IXVARO.EdaData.EdaExceptionType.PreGenImagesException:
                    return ExceptionType.PreGenImagesException;
                case IXVARO.EdaData.EdaExceptionType.ProjectedFileNotFound:
                    return ExceptionType.ProjectedFileNotFound;
                case IXVARO.EdaData.EdaExceptionType.RedactionException:
                    return ExceptionType.RedactionException;
                case IXVARO.EdaData.EdaExceptionType.SecureBoxException:
                    return ExceptionType.SecureBoxException;
                case IXVARO.EdaData.EdaExceptionType.SkippedAttachment:
                    return ExceptionType.SkippedAttachment;
                // CaseArchTimeoutException maps to TimeOutExceededWhileArchiving, the pair whose
                // names differ most.
                case IXVARO.EdaData.EdaExceptionType.CaseArchTimeoutException:
                    return ExceptionType.TimeOutExceededWhileArchiving;
                case IXVARO.EdaData.EdaExceptionType.UnprotectFailed:
                    return ExceptionType.UnprotectFailed;
                case IXVARO.EdaData.EdaExceptionType.Unrecognized:
                    return ExceptionType.Unrecognized;
                case IXVARO.EdaData.EdaExceptionType.Macro:
                    return ExceptionType.Macro;
                case IXVARO.EdaData.EdaExceptionType.PostGenCheckFail:
                    return ExceptionType.PostGenCheckFail;
                // PdfConvert becomes PdfConversion, and the reverse switch maps PdfConversion back
                // to PdfConvert.
                case IXVARO.EdaData.EdaExceptionType.PdfConvert:
                    return ExceptionType.PdfConversion;
                case IXVARO.EdaData.EdaExceptionType.MessageCenter:
                    return ExceptionType.MessageCenter;
                case IXVARO.EdaData.EdaExceptionType.InvalidDateValue:
                    return ExceptionType.InvalidDateValue;
                case IXVARO.EdaData.EdaExceptionType.NonExcludableException:
                    return ExceptionType.NonExcludableException;
                // GeneralError keeps the same name on both sides; in the reverse switch it is
                // listed in a different position, which does not matter for a switch.
                case IXVARO.EdaData.EdaExceptionType.GeneralError:
                    return ExceptionType.GeneralError;
                case IXVARO.EdaData.EdaExceptionType.License:
                    return ExceptionType.License;
                case IXVARO.EdaData.EdaExceptionType.IllegalXmlCharacter:
                    return ExceptionType.IllegalXmlCharacter;
                case IXVARO.EdaData.EdaExceptionType.TeamsNonChatItems:
                    return ExceptionType.TeamsNonChatItems;
                case IXVARO.EdaData.EdaExceptionType.ExtractionError:
                    return ExceptionType.ExtractionError;
                case IXVARO.EdaData.EdaExceptionType.UnsupportedFile:
                    return ExceptionType.UnsupportedFile;
                // EDA values not listed here, including EDA Unknown, become contract Unknown. In
                // CountsByType this can yield several Unknown entries.
                default:
                    return ExceptionType.Unknown;
            }
        }

        /// <summary>
        /// Used by ExceptionManager.ConvertToEdaExceptionTypes when building query filters. The
        /// cases are in a different order from FromEdaExceptionType, so check completeness by name,
        /// not by position.
        /// </summary>
        internal static IXVARO.EdaData.EdaExceptionType ToEdaExceptionType(this ExceptionType type)
        {
            switch (type)
            {
                // Reverse of the first pair above: AttachmentItemConflict goes back to
                // EmailDuplicate.
                case ExceptionType.AttachmentItemConflict:
                    return IXVARO.EdaData.EdaExceptionType.EmailDuplicate;
                case ExceptionType.ConflictingControl:
                    return IXVARO.EdaData.EdaExceptionType.ControlUndefinedInTemplate;
                case ExceptionType.PdfTemplateMappingException:
                    return IXVARO.EdaData.EdaExceptionType.PdfTemplateMappingException;
                case ExceptionType.ConversionError:
                    return IXVARO.EdaData.EdaExceptionType.UnsupportedObjectType;
                case ExceptionType.EncryptedDocument:
                    return IXVARO.EdaData.EdaExceptionType.AttachmentOnProtectedDocument;
                case ExceptionType.ConflictingTemplate:
                    return IXVARO.EdaData.EdaExceptionType.ExcelTemplateMappingException;
                case ExceptionType.EmptyControlWithoutTemplate:
                    return IXVARO.EdaData.EdaExceptionType.EmptyControlWithoutTemplate;
                case ExceptionType.Grouping:
                    return IXVARO.EdaData.EdaExceptionType.GroupedNatives;
                // GeneralError appears here, earlier than in the forward switch; each pair still
                // maps to the value it came from.
                case ExceptionType.GeneralError:
                    return IXVARO.EdaData.EdaExceptionType.GeneralError;
                case ExceptionType.ImageNotAvailable:
                    return IXVARO.EdaData.EdaExceptionType.ImageNotAvailable;
                case ExceptionType.ItemCountLimit:
                    return IXVARO.EdaData.EdaExceptionType.ItemCountLimitExceeded;
                case ExceptionType.ConversionLockTimeout:
                    return IXVARO.EdaData.EdaExceptionType.ConversionLockTimeout;
                case ExceptionType.MsgParseOutPath:
                    return IXVARO.EdaData.EdaExceptionType.MsgParseOutPath;
                case ExceptionType.NativeFileNotFound:
                    return IXVARO.EdaData.EdaExceptionType.NativeFileNotFound;
                case ExceptionType.NativeFailToJoinStream:
                    return IXVARO.EdaData.EdaExceptionType.NativeFailToJoinStream;
                case ExceptionType.RollbackFailed:
                    return IXVARO.EdaData.EdaExceptionType.RollbackFailed;
                case ExceptionType.MailMerge:
                    return IXVARO.EdaData.EdaExceptionType.MailMergeException;
                case ExceptionType.PreGenImagesException:
                    return IXVARO.EdaData.EdaExceptionType.PreGenImagesException;
                case ExceptionType.ProjectedFileNotFound:
                    return IXVARO.EdaData.EdaExceptionType.ProjectedFileNotFound;
                case ExceptionType.RedactionException:
                    return IXVARO.EdaData.EdaExceptionType.RedactionException;
                case ExceptionType.SecureBoxException:
                    return IXVARO.EdaData.EdaExceptionType.SecureBoxException;
                case ExceptionType.SkippedAttachment:
                    return IXVARO.EdaData.EdaExceptionType.SkippedAttachment;
                // TimeOutExceededWhileArchiving returns CaseArchTimeoutException, completing the
                // round trip for that pair.
                case ExceptionType.TimeOutExceededWhileArchiving:
                    return IXVARO.EdaData.EdaExceptionType.CaseArchTimeoutException;
                case ExceptionType.UnprotectFailed:
                    return IXVARO.EdaData.EdaExceptionType.UnprotectFailed;
                case ExceptionType.Unrecognized:
                    return IXVARO.EdaData.EdaExceptionType.Unrecognized;
                case ExceptionType.Macro:
                    return IXVARO.EdaData.EdaExceptionType.Macro;
                case ExceptionType.PostGenCheckFail:
                    return IXVARO.EdaData.EdaExceptionType.PostGenCheckFail;
                case ExceptionType.PdfConversion:
                    return IXVARO.EdaData.EdaExceptionType.PdfConvert;
                case ExceptionType.MessageCenter:
                    return IXVARO.EdaData.EdaExceptionType.MessageCenter;
                case ExceptionType.License:
                    return IXVARO.EdaData.EdaExceptionType.License;
                case ExceptionType.IllegalXmlCharacter:
                    return IXVARO.EdaData.EdaExceptionType.IllegalXmlCharacter;
                case ExceptionType.InvalidDateValue:
                    return IXVARO.EdaData.EdaExceptionType.InvalidDateValue;
                case ExceptionType.NonExcludableException:
                    return IXVARO.EdaData.EdaExceptionType.NonExcludableException;
                case ExceptionType.TeamsNonChatItems:
                    return IXVARO.EdaData.EdaExceptionType.TeamsNonChatItems;
                case ExceptionType.ExtractionError:
                    return IXVARO.EdaData.EdaExceptionType.ExtractionError;
                case ExceptionType.UnsupportedFile:
                    return IXVARO.EdaData.EdaExceptionType.UnsupportedFile;
                // Unlisted contract values, including contract Unknown, become EDA Unknown, so a
                // filter containing such a type asks the model for Unknown exceptions.
                default:
                    return IXVARO.EdaData.EdaExceptionType.Unknown;
            }
        }
    }
}
