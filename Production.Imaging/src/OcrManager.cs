/*
 * Public entry for OCR: it licenses the imaging library once per process, checks the options, and
 * runs OcrHandler on a thread-pool thread, returning a ResultStatus instead of throwing.
 * ExecuteSync blocks on the same path that ExecuteAsync starts, and the cancellation token reaches
 * the handler inside the options.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Production.Imaging.Common.Models;
using Production.Imaging.Common.Results;

namespace Production.Imaging
{
    /// <summary>
    /// Provides ability to OCR a file 
    /// </summary>
    public class OcrManager
    {
        private static readonly Exception LoadStaticException;

        /// <summary>
        /// Class constructor
        /// </summary>
        static OcrManager()
        {
            try
            {
                PriviDor.Vintasoft.VsLicense.Register();
            }
            catch (Exception ex)
            {
                // The static constructor does not run again, so a registration failure is kept
                // here and reported by every later call.
                LoadStaticException = ex;
            }
        }

        public ResultStatus ExecuteSync(OcrOptions options)
        {
            // The awaited work in CancellableOcrOperation uses ConfigureAwait(false), so blocking
            // here does not need the caller's synchronization context to finish.
            return ExecuteAsync(options, CancellationToken.None)
                .GetAwaiter().GetResult();
        }

        public Task<ResultStatus> ExecuteAsync(OcrOptions ocrOptions, CancellationToken cancellationToken)
        {
            var status = new ResultStatus();
            if (LoadStaticException != null)
            {
                status.SetException(LoadStaticException);
                return Task.FromResult(status);
            }

            try
            {
                // A null options object or failed validation yields a failed status carrying the
                // exception, and no OCR work is started.
                if (ocrOptions == null)
                    throw new ArgumentException("ProductionOptions");

                ocrOptions.ValidateProperties();
            }
            catch (Exception ex)
            {
                status.SetException(ex, null);
                return Task.FromResult(status);
            }

            ocrOptions.CancelToken = cancellationToken;

            Task<ResultStatus> rs = CancellableOcrOperation(status, ocrOptions);

            // The call above returns once the OCR work is queued on the thread pool, so this
            // collection runs while OCR proceeds.
            GC.Collect();

            return rs;
        }

        private async Task<ResultStatus> CancellableOcrOperation(ResultStatus status, OcrOptions ocrOptions)
        {
            try
            {
                status = new ResultStatus();

                status = await Task.Run(() => OcrHandler.Execute(ocrOptions)).ConfigureAwait(false);

                if (status.Description != null && status.Description.Contains("canceled"))
                {
                    status.SetCancelStatus();
                }
            }
            catch (Exception e)
            {

                // Only an AggregateException holding a ThreadAbortException is reported as
                // Cancelled; any other exception becomes a failed status.
                if (e is AggregateException ag && ag.InnerExceptions.Count > 0 && ag.InnerExceptions.Any(ie => ie is ThreadAbortException )
                    )
                    status.SetStatus(Common.Results.ErrorCodes.Cancelled, "Task Cancelled");
                else
                    status.SetException(e, null);
            }

            return status;
        }
    }
}
