/*
 * Expands attachments stored in a PDF portfolio. Whole-document expansion is left to
 * PdfExpanderBase. ExpandSingle opens an iTextSharp reader on the file or buffer, looks up the
 * attachment the target URI names, and expands it, closing the reader in a finally block.
 */
using System;
using System.IO;
using VELMELIA.GenUtils.Util;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using iTextSharp.text.pdf;
using IXVARO.Dps.Compound;
using IXVARO.Dps.FormatHelpers;
using IXVARO.FileIdentification;
using Directory = System.IO.Directory;
using File = System.IO.File;

namespace IXVARO.Dps.Archive
{
    public class PdfPortfolioExpander : PdfExpanderBase
    {
        public override Expanders ExpanderType => Expanders.PdfPortfolioExpander;

        public override void ExpandAll(DpsDocument parentDoc, byte[] parentBuffer)
        {
            base.ExpandAll(parentDoc, parentBuffer);
        }

        /// <summary>
        /// If the lookup or expansion throws before a document exists, a document built from the
        /// URI's name and locator is created to hold the error. Any exception therefore yields a
        /// document rather than null.
        /// </summary>
        public override DpsDocument ExpandSingle(DpsDocument parentDoc, byte[] parentBuffer, UriPoint targetUri)
        {
            DpsDocument outDoc = null;
            PdfReader reader = null;

            try
            {
                reader = PdfHelper.OpenPdfReader(parentDoc.WorkingFile, parentBuffer);
                PdfEntry attachment = GetPdfEntry(targetUri, reader);
                // The URI's ResumeAtOffset is passed through, so a nested expansion can resume
                // partway through.
                outDoc = ExpandAttachment(parentDoc, attachment, false, true, targetUri.ResumeAtOffset);
            }
            catch (Exception ex)
            {
                if (outDoc == null)
                {
                    outDoc = DpsDocFromPdfAttachment(parentDoc, targetUri.CompositeName, CurrentOffset, targetUri.Locator);
                }
                var msg = $"Pdf entry expansion failure [Container:{parentDoc.FullPath} Name:{targetUri.CompositeName}]";
                outDoc.Exceptions.Add(new ListingException(ExpanderType, msg, ex));
                Log.Error(msg + Environment.NewLine + ex.ToLogMessage());
            }
            finally
            {
                CloseReader(reader);
            }
            return outDoc;
        }
    }
}
