/*
 * Converts a document that Aspose.Words can read into a PDF. Execute loads the source with a
 * progress callback tied to the cancel token. If the load fails on a password and passwords were
 * supplied, WordDecryptor opens the file with them and that document is saved instead. Every save
 * runs inside a HardAborter while the calling thread polls the cancel token and aborts the save on
 * request. WordsPageSavingCallback relays per-page save progress through its base class's event.
 */
using Aspose.Words;
using Aspose.Words.Loading;
using Aspose.Words.Saving;
using Production.Imaging.Helpers;
using Production.Imaging.Models;
using System;
using System.Threading;

namespace Production.Imaging.FileHandlers
{
    internal class WordFileHandler : FileHandlerBase, IFileHandler
    {
        public WordFileHandler(FileHandlerOptions options)
            : base(options) { }
        public void Execute()
        {
            try
            {
                LoadingProgressCallback callback = new LoadingProgressCallback(Options.CancelToken);
                {
                    var loadOptions = new LoadOptions
                    {
                        ProgressCallback = callback
                    };
                    Document doc = new Document(Options.SourceFile, loadOptions);

                    SaveWithCancellationToken(doc);
                }
            }
            catch (IncorrectPasswordException) when (Options.Passwords != null && Options.Passwords.Count > 0)
            {
                // This is reached only when the load failed on a password and at least one
                // password was given; with none, the exception falls through to the general
                // handler and is rethrown.
                WordDecryptor decryptor = new WordDecryptor();
                Document decrypted = decryptor.DecryptOfficeDocuments<Document>(Options.SourceFile, Options.Passwords);
                // A null result means no decrypted document came back, so the general password
                // error is raised instead.
                if (decrypted != null)
                {
                    SaveWithCancellationToken(decrypted);
                    return;
                }
                throw new ProductionImagingException("Unknown Exception Occurred Trying to Open Password Protected File");
            }
            catch (OperationCanceledException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private bool SaveAsPdf(Document doc)
        {
            PdfSaveOptions saveOptions = new PdfSaveOptions
            {
                SaveFormat = SaveFormat.Pdf
            };
            doc.Save(Options.TargetFile, saveOptions);
            return true;
        }

        private void SaveWithCancellationToken(Document doc)
        {
            HardAborter aborter = new HardAborter();
            aborter.Start(() => SaveAsPdf(doc));
            // The token is checked every 100 ms, so cancellation is seen only between sleeps, and
            // the loop keeps waiting until the aborter reports completion even after Abort.
            while (!aborter.Completed)
            {
                if (Options.CancelToken.IsCancellationRequested)
                {
                    aborter.Abort();
                }
                Thread.Sleep(100);
            }
            // An aborted save surfaces as OperationCanceledException, the same type a cancelled
            // load raises; any other exception captured on the save thread is wrapped below.
            if (aborter.WasAborted)
            {
                throw new OperationCanceledException($"Timed out saving the document.\n{aborter.ThreadException}");
            }
            if (aborter.ThreadException != null)
            {
                throw new ProductionImagingException($"Error saving the document.\n{aborter.ThreadException}");
            }
        }
    }

    public class WordsPageSavingCallback : FileSavingCallbackBase, IPageSavingCallback
    {
        private readonly int _pageCount;

        public WordsPageSavingCallback(Action<Common.EventArguments.FileConverterEventArgs> progressEvent, int pageCount)
            : base(progressEvent)
        {
            _pageCount = pageCount;
        }

        #region IPageSavingCallback implementation

        /// <summary>
        /// Page is saving.
        /// </summary>
        /// <param name="args">Arguments.</param>
        public void PageSaving(PageSavingArgs args)
        {
            // Passes the current page index and the page count fixed at construction to FireEvent.
            FireEvent(args.PageIndex, _pageCount);
        }

        #endregion
    }

    public class WordDecryptor : DecryptorBase
    {
        public override T OpenDocument<T>(string sourceFile, string password)
        {
            LoadOptions options = new LoadOptions
            {
                Password = password
            };
            // T is built by reflection through a (string, LoadOptions) constructor, so T must have
            // one, as Aspose.Words Document does.
            return (T)Activator.CreateInstance(typeof(T), sourceFile, options);
        }
    }
}
