/*
 * Converts a presentation, hidden slides included, to PDF in one of three layouts picked by
 * PowerPointImagingType: notes below each slide, each slide followed by pages of its notes text,
 * or slides alone. An InvalidPasswordException with passwords supplied hands the list to
 * PPTDecryptor, and the presentation it returns is saved. A progress callback tied to the cancel
 * token throws on cancellation and keeps the exception. Every branch rethrows that kept exception
 * once Save returns.
 */
using System;
using System.Linq;
using System.Text;
using Aspose.Slides;
using Aspose.Slides.Export;
using Production.Imaging.Helpers;
using Production.Imaging.Models;

namespace Production.Imaging.FileHandlers
{
    internal class PowerPointFileHandler : FileHandlerBase, IFileHandler {        
        public PowerPointFileHandler(FileHandlerOptions options) : base(options)
        {
        }

        public void Execute() {
            try
            {
                using var ppt = new Presentation(Options.SourceFile);
                SaveAsPdf(ppt);
            }
            catch (InvalidPasswordException) when (Options.Passwords != null && Options.Passwords.Count > 0)
            {
                // Reached only when passwords were given. Otherwise the when filter is false and
                // the InvalidPasswordException leaves Execute unchanged.
                var decryptor = new PPTDecryptor();
                using var ppt = decryptor.DecryptOfficeDocuments<Presentation>(Options.SourceFile, Options.Passwords);

                // A null result from the decryptor becomes a ProductionImagingException.
                if (ppt != null)
                {
                    SaveAsPdf(ppt);
                }
                else
                {
                    throw new ProductionImagingException("Unknown Exception Occurred Trying to Open Password Protected File");
                }
            }
        }

        private void SaveAsPdf(IPresentation ppt) {
            // One callback serves the whole save, so its ProgressError is checked after whichever
            // Save call the branch makes.
            var callback = new PowerPointPageSavingCallback(Options.CancelToken);
            var pdfOptions = new PdfOptions
            {
                ShowHiddenSlides = true,
                ProgressCallback = callback
            };
            
            if (Options.PowerPointImagingType == Common.Enums.PowerPointImagingTypes.SlidesAndNotes)
            {
                //We have notes so use this to tweak output.                
                pdfOptions.SlidesLayoutOptions = new NotesCommentsLayoutingOptions
                {
                    NotesPosition = NotesPositions.BottomFull,                    
                };

                ppt.Save(Options.TargetFile, SaveFormat.Pdf, pdfOptions);
                if (callback.ProgressError != null)
                {
                    throw callback.ProgressError;
                }
            }
            else if (Options.PowerPointImagingType == Common.Enums.PowerPointImagingTypes.SlidesAndNotesFullPage)
            {                                                
                var slideSize = ppt.SlideSize.Size;                
                // Notes are split into pages once their paragraph heights reach this limit. For a
                // slide 540 high, the limit is 540 × 0.95 − 20 = 493.
                float maxHeight = ((slideSize.Height * 0.95f) - 20);
               
                // A new Presentation starts with one blank slide. It stays at index 0 as the
                // template cloned for each notes page and is removed before saving.
                Presentation result = new Presentation();
                // The output keeps the source slide size without scaling, so cloned slides keep
                // their geometry.
                result.SlideSize.SetSize(slideSize.Width, slideSize.Height, SlideSizeScaleType.DoNotScale);

                foreach (var slide in ppt.Slides)
                {
                    //Add the slide
                    result.Slides.AddClone(slide);
                    
                    //Add the notes and account for page breaks when online is too long for the presentation size.
                    if (slide.NotesSlideManager.NotesSlide != null &&
                        !string.IsNullOrEmpty(slide.NotesSlideManager.NotesSlide.NotesTextFrame.Text))
                    {
                        //Note we use Paragraphs instead of Portions for text detection as Portions can compress for multiple lines.
                        var notes = slide.NotesSlideManager.NotesSlide.NotesTextFrame.Paragraphs;
                        float totalHeight = 0;
                        float maxWidth = 0;

                        StringBuilder textAccumulator = new StringBuilder();

                        // Non-empty paragraphs add their text and height. A page is emitted once
                        // the sum reaches maxHeight, or at the last paragraph. With a limit of 493
                        // and heights 200, 200 and 150, nothing is emitted until the third
                        // paragraph, whose page then holds all three at a height of 550.
                        foreach (var note in notes) {
                            var text = note.Text;
                            var noteRect = note.GetRect();

                            if (!string.IsNullOrEmpty(text))
                            {
                                textAccumulator.AppendLine(text);
                                totalHeight += noteRect.Height;
                                if (noteRect.Width > maxWidth) {
                                    maxWidth = noteRect.Width;
                                }
                            }
                            
                            if (totalHeight >= maxHeight || note == notes.Last()) {
                                // Each notes page is a clone of the blank template slide with its
                                // own solid white background.
                                var newSlide = result.Slides.AddClone(result.Slides[0]);
                                newSlide.Background.Type = BackgroundType.OwnBackground;
                                newSlide.Background.FillFormat.FillType = FillType.Solid;
                                newSlide.Background.FillFormat.SolidFillColor.Color = System.Drawing.Color.White;

                                //manipulate shape size to hold all the text we can.
                                maxWidth = slideSize.Width - 20;
                                // The text box is centred vertically and sits 10 in from the left,
                                // with a width of the slide width minus 20. On a 540-high slide,
                                // notes totalling 300 start at y = 120.
                                var y = (slideSize.Height - totalHeight) / 2;                                                                

                                //Add text box
                                var shape = newSlide.Shapes.AddAutoShape(ShapeType.Rectangle, 10, y, maxWidth, totalHeight);
                                // With no fill and no outline, only the text shows on the white
                                // page.
                                shape.FillFormat.FillType = FillType.NoFill;
                                shape.LineFormat.FillFormat.FillType = FillType.NoFill;                                
                                shape.UseBackgroundFill = true;
                                var textFrame = shape.AddTextFrame(textAccumulator.ToString());
                                textFrame.TextFrameFormat.AutofitType = TextAutofitType.Normal;
                                foreach (var paragraph in textFrame.Paragraphs) {
                                    paragraph.ParagraphFormat.Alignment = TextAlignment.Left;
                                    paragraph.ParagraphFormat.DefaultPortionFormat.FillFormat.FillType = FillType.Solid;
                                    paragraph.ParagraphFormat.DefaultPortionFormat.FillFormat.SolidFillColor.Color = System.Drawing.Color.Black;
                                }
                                
                                // Starting over after each page keeps text already placed from
                                // being repeated.
                                totalHeight = 0;
                                textAccumulator = new StringBuilder();
                            }
                        }                        
                    }
                }

                // Removing the template last keeps index 0 valid for every clone above.
                result.Slides.RemoveAt(0);

                result.Save(Options.TargetFile, SaveFormat.Pdf, pdfOptions);

                if (callback.ProgressError != null) {
                    throw callback.ProgressError;
                }
            }
            else {
                ppt.Save(Options.TargetFile, SaveFormat.Pdf, pdfOptions);
                if (callback.ProgressError != null)
                {
                    throw callback.ProgressError;
                }
            }            
        }
    }

    public class PowerPointPageSavingCallback : IProgressCallback
    {
        System.Threading.CancellationToken CancelToken { get; set; }
        public Exception ProgressError { get; set; }
        public PowerPointPageSavingCallback(System.Threading.CancellationToken cancelToken) {
            CancelToken = cancelToken;
        }

        /// <summary>
        /// The exception is stored before it is thrown so the save branches can rethrow it after
        /// Save returns. The message rounds progress down, so 42.7 becomes 42%.
        /// </summary>
        public void Reporting(double progressValue)
        {
            //Throwing this directly from the callback creates an unhandled exception in the callers thread.
            if (CancelToken.IsCancellationRequested)
            {
                ProgressError = new OperationCanceledException($"Powerpoint/Slide saving timed out at {Math.Floor(progressValue)}%.");
                throw ProgressError;
            }           
        }
    }


    public class PPTDecryptor : DecryptorBase
    {
        public override Presentation OpenDocument<Presentation>(string sourceFile, string password)
        {
            var opts = new Aspose.Slides.LoadOptions { 
                Password = password
            };

            // Presentation is the method's type parameter here, so the instance is created by
            // reflection from a constructor taking the path and Slides load options.
            return (Presentation)Activator.CreateInstance(typeof(Presentation), sourceFile, opts);            
        }
    }
}
