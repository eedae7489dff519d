/*
 * Helpers over parsed documents that classify a document by walking its Parent chain, and that
 * turn a processing exception into an exception record. MapExceptionType chooses the exception
 * type, and ToExceptionItem uses it to fill an Analysis critical-fault record. Along the way,
 * specially marked mail-log messages are split into message and detail.
 */
using IXVARO.Dps;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.FileIdentification;
using System;

namespace IXVARO.Eda
{
    public static class DpsExtensions
    {
        public static bool IsTopLevelEmail(this DpsDocument doc)
        {
            // An email counts as top level only when no ancestor is also an email. For example, an
            // email attached inside another email returns false.
            var isEmail = doc.SuperType == DpsItemSuperTypes.Email;
            
            if (!isEmail)
                return false;

            DpsDocument parent;
            for (parent = doc.Parent; parent != null; parent = parent.Parent)
            {
                if (parent.SuperType == DpsItemSuperTypes.Email)
                {
                    isEmail = false;
                    break;
                }
            }
            
            return isEmail;

        }

        public static bool IsOutlookPstItem(this DpsDocument doc)
        {
            var isPstItem = false;

            if (doc.FileCat != FileCategory.OutlookItem)
                return false;
            
            // The nearest PST or OST ancestor decides: a PST gives true, an OST ends the walk with
            // false, and an item with neither ancestor gives false.
            for (var ancestor = doc.Parent; ancestor != null; ancestor = ancestor.Parent)
            {
                if (ancestor.FileType.IsPst())
                {
                    isPstItem = true;
                    break;
                }
                
                if (ancestor.FileType.IsOst())
                {
                    break;
                }

            }

            return isPstItem;

        }

        /// <summary>
        /// The result stays Unknown unless a rule below matches.
        /// </summary>
        public static EdaExceptionType MapExceptionType(this DpsProcessExceptionBase spx)
        {
            // start with a default value.
            var exType = EdaExceptionType.Unknown;

            // if ParseException, we need to look at the filecat to 
            // determine the proper exception type.
            if (spx is ParseException)
            {
                var px = spx as ParseException;
                // Categories are tested in this order and the first match wins.
                if (px.FileCat.IsArchive()) exType = EdaExceptionType.ExtractingArchiveFailed;
                else if (px.FileCat.IsForensicImage()) exType = EdaExceptionType.ExtractingForensicImageFailed;
                else if (px.FileCat.IsMailStore()) exType = EdaExceptionType.ParseMailLogFailed;
                else if (px.FileCat.IsUfdr()) exType = EdaExceptionType.ExtractionError;
                else if (px.FileCat.IsEmail()) exType = EdaExceptionType.ParseEmailFailed;
                // Else - default value stands.
            }
            else
            {
                // For other exceptions, AssociatedProcess is compared with five values; any other
                // value leaves Unknown.
                if (spx.AssociatedProcess == SubProcessFlags.NSRL) exType = EdaExceptionType.NsrlHashingFailed;
                if (spx.AssociatedProcess == SubProcessFlags.CULLING) exType = EdaExceptionType.CullingFailed;
                if (spx.AssociatedProcess == SubProcessFlags.DETAILEDCULLING) exType = EdaExceptionType.DetailedCullingFailed;
                if (spx.AssociatedProcess == SubProcessFlags.IMAGING) exType = EdaExceptionType.ImagingFailed;
                if (spx.AssociatedProcess == SubProcessFlags.IMAGINGCLEANUP) exType = EdaExceptionType.ImageCleanupFailed;
            }

            return exType;
        }

        public static ExceptionItem ToExceptionItem(this DpsProcessExceptionBase spx, int agentInstanceId = 0, int sourceId = 0,
            int inventoryId = 0, string compositeName = "")
        {
            var exType = spx.MapExceptionType();
            var message = spx.Message;
            var detail = spx.ToString();

            // Different handling for mail log exceptions
            if (exType == EdaExceptionType.ParseMailLogFailed &&
               spx.Message.StartsWith("@@LN::ERROR@@"))
            {
                // The text between the first two "||" becomes the message and everything after the
                // second becomes the detail, so "@@LN::ERROR@@||abc||xyz" gives message "abc" and
                // detail "xyz". Both delimiters must be present, or Substring throws.
                var messageStartPosition = spx.Message.IndexOf("||") + "||".Length;
                var messageEndPosition = spx.Message.IndexOf("||", messageStartPosition);
                message = spx.Message.Substring(messageStartPosition, messageEndPosition - messageStartPosition);
                detail = spx.Message.Substring(messageEndPosition + "||".Length);
            }

            // Activity and category are fixed; only the type, the texts, the optional ids and the
            // file reference vary.
            var dbException = new ExceptionItem()
            {
                Activity = Activities.Analysis,
                Category = EdaExceptionCategory.CriticalFault,
                ExceptionType = exType,
                Message = message,
                Detail = detail,
                AgentInstanceId = agentInstanceId,
                SourceId = sourceId,
                InventoryId = inventoryId,
                FileRef = compositeName
            };

            return dbException;

        }

    }
}
