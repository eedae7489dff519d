using System;
using System.IO;
using Aspose.Email;
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Loading;
using Aspose.Words.Saving;
using Aspose.Words.Tables;
using Production.Imaging.Models;

namespace Production.Imaging.FileHandlers
{
    internal class MailFileHandler : FileHandlerBase, IFileHandler
    {
        public MailFileHandler(FileHandlerOptions options) : base(options)
        {
        }

        public void Execute()
        {
            using var mail = MailMessage.Load(Options.SourceFile);

            //adjust time zone of the email if defined
            if (!string.IsNullOrEmpty(Options.TimeZoneId))
            {
                try
                {
                    TimeSpan zone;
                    // Check if the zone is the email original time zone, so skip the conversion
                    if (string.Compare(Options.TimeZoneId, "EMAIL TIMEZONE", true) == 0)
                    {
                        zone = mail.TimeZoneOffset;                        
                    }
                    else
                    {
                        zone = GetTimeZoneOffsetForEmail(mail, Options.TimeZoneId);                        
                    }
                    mail.TimeZoneOffset = zone;                   
                }
                catch
                {
                }
            }

            // The temporary file is deleted when the stream is closed.
            using var stream = new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None,
                    4096, FileOptions.DeleteOnClose);

            //this css hack was required to stop the left and right indents that was saved for a 
            // reply by evolution which then blows out the email width and makes the remainder of the pages blank
            var opts = MhtSaveOptions.DefaultMhtml;
            string styles = opts.CssStyles;
            const string cssProperty = "blockquote {padding:0;margin:0;}";
            // The rule goes just before the last closing style tag, and if no tag is found after
            // position 0 the styles are left unchanged.
            int insertIndex = styles.LastIndexOf(@"</style>", StringComparison.OrdinalIgnoreCase);
            if (insertIndex > 0)
            {
                string updatedStyles = styles.Insert(insertIndex, cssProperty);
                opts.CssStyles = updatedStyles;
            }

            // Word loads from this same stream, so reading starts from the beginning once the
            // position is reset after the save.
            mail.Save(stream, opts);
            stream.Position = 0;

            //load the saved time stamped message as html
            var html = new Aspose.Words.Loading.HtmlLoadOptions
            {
                SupportVml = true
            };

            var doc = new Document(stream, html);
            
            //build in fix for image (which are shapes) to match page size
            //build in fix for tables which never seem to fill page width
            foreach (Table table in doc.GetChildNodes(NodeType.Table, true)) {                
                // Each table is set to full page width and fitted to the window.
                table.PreferredWidth = PreferredWidth.FromPercent(100);
                table.AllowAutoFit = true;
                table.AutoFit(AutoFitBehavior.AutoFitToWindow);
            }
            foreach (Shape shape in doc.GetChildNodes(NodeType.Shape, true)) {
                ResizeImage(shape);
            }

            var pdfSaveOptions = new PdfSaveOptions() {
                SaveFormat = SaveFormat.Pdf,              
            };           

            doc.Save(Options.TargetFile, pdfSaveOptions);
            doc.Cleanup();
        }

       
        private TimeSpan GetTimeZoneOffsetForEmail(MailMessage mail, string targetTimeZone)
        {
            DateTime newTime = DateTime.MinValue;
            // An unknown time zone id throws here, and Execute ignores that error.
            var targetTimezoneInfo = TimeZoneInfo.FindSystemTimeZoneById(targetTimeZone);

            try
            {  
                newTime = mail.Date;
            }
            catch { }

            TimeSpan zone;
            // If reading the date failed it stays at MinValue, and then the zone's base offset is
            // used without daylight saving.
            if (!DateTime.Equals(DateTime.MinValue, newTime))
            {
                newTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(newTime, targetTimezoneInfo.Id);
                zone = targetTimezoneInfo.GetUtcOffset(newTime);
            }
            else
            {
                zone = targetTimezoneInfo.BaseUtcOffset;
            }

            return zone;
        }

        /// <summary>
        /// Shrinks an image that is larger than the page so it fits between the margins, keeping
        /// its proportions.
        /// </summary>
        public static void ResizeImage(Shape image) {
            if (!image.HasImage)
                return;
           
            var pageSetup = image.ParentParagraph.ParentSection.PageSetup;
            double pageWidth;
            double pageHeight;

            // An inline image is limited to the area inside the margins, while a floating image is
            // limited to the full page.
            if (image.IsInline)
            {
                pageWidth = pageSetup.PageWidth - (pageSetup.LeftMargin + pageSetup.RightMargin);
                pageHeight = pageSetup.PageHeight - (pageSetup.TopMargin + pageSetup.BottomMargin);
            }
            else
            {
                pageWidth = pageSetup.PageWidth;
                pageHeight = pageSetup.PageHeight;
            }

           
            if (image.ImageData.ImageSize.WidthPoints > pageWidth ||
                image.ImageData.ImageSize.HeightPoints > pageHeight ||
                image.Width > pageWidth || image.Height > pageHeight)
            {
                image.AspectRatioLocked = true;
                // The width is always set to the space between the margins, even for floating
                // images, and the locked aspect ratio sets the height.
                image.Width = pageSetup.PageWidth - (pageSetup.LeftMargin + pageSetup.RightMargin);
            }
                
        }
    }

    /// <summary>
    /// Reports each saved page against a page count fixed when the callback was created.
    /// </summary>
    public class MailPageSavingCallback : FileSavingCallbackBase, IPageSavingCallback
    {
        private readonly int _pageCount;

        public MailPageSavingCallback(Action<Common.EventArguments.FileConverterEventArgs> progressEvent, int pageCount)
            : base(progressEvent)
        {
            _pageCount = pageCount;
        }

        public void PageSaving(PageSavingArgs args)
        {           
            FireEvent(args.PageIndex, _pageCount);
        }
    }
}
