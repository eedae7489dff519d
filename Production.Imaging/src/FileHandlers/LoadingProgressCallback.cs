using System;
using System.Threading;
using Aspose.Words;
using Aspose.Words.Loading;
using Aspose.Words.Tables;
namespace Production.Imaging.FileHandlers
{
    //Required to handle timeouts
    public class LoadingProgressCallback : IDocumentLoadingCallback
    {
        private CancellationToken _token { get; set; }

        public LoadingProgressCallback(CancellationToken token) {
            _token = token;
        }
       
        /// <summary>
        /// Called repeatedly while a document loads, and stops the load once the token is
        /// cancelled.
        /// </summary>
        public void Notify(DocumentLoadingArgs args)
        {
            // Throwing an exception is the only way to stop a document load.
            if (_token.IsCancellationRequested)
            {
                throw new OperationCanceledException($"Document processing timed out at {Math.Floor(args.EstimatedProgress)}%.");
            }
        }
    }
}
