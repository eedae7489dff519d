/*
 * Public entry point that classifies a path by extension and runs the matching processor on a
 * long-running task. Unsupported extensions fail at once with a completed task. Otherwise the
 * worker sets the shared options' path under a lock, runs the TIFF or PDF processor and returns
 * its status. A continuation then turns faults and cancellation into error or Canceled statuses
 * and forces a garbage collection. The synchronous method blocks on the same path.
 */
using System.Linq;
using VELMELIA.Logging;
using ResizingEngine.DataObjects;
using ResizingEngine.Processors;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ResizingEngine;

public sealed class ResizingManager
{
   private const string PdfExtension = ".pdf";
   private static readonly string[] TiffExtensions = { ".tif", ".tiff" };
   private readonly IResizingProcessorFactory Factory;
   private readonly ResizingOptions Options;

   public ResizingManager(ResizingOptions options)
   {
      Options = options;
      // There is one factory per manager, so every file run through this manager reuses the same
      // two processors and their per-file state.
      Factory = new ResizingProcessorFactory(options.TiffResolution);
   }

   public Task<ResultStatus> ResizeImageAsync(string path, CancellationToken cancellationToken)
   {
      Log.Info($"Resizing document '{path}'.");
      // The worker lambda captures and reassigns this variable; if a processor throws before
      // returning, this initial object receives the exception or cancel status.
      var status = new ResultStatus(ResizingErrorCodes.AllPagesResized, "All pages were resized");
      // Unsupported files return an already completed task carrying the error, without starting a
      // worker.
      if (GetFileType(path) == FileType.Other)
      {
         status.SetException(new Exception($"File type of file '{path}' is not supported."));
         return Task.FromResult(status);
      }

      // Options is shared, so its path is set and used under a lock to keep concurrent calls on one
      // manager apart.
      return Task.Factory.StartNew(o =>
      {
         try
         {
            // Cancellation aborts the worker thread itself; the abort is ended below, since a task
            // whose thread is aborted never completes under Mono, and the worker returns Canceled.
            using (cancellationToken.Register(Thread.CurrentThread.Abort))
            {
               var options = (ResizingOptions)o;
               lock (options)
               {
                  options.FilePath = path;
                  // Dispatch reads options.FileType rather than the extension checked above; any
                  // value other than Tiff goes to the PDF processor.
                  status = options.FileType == FileType.Tiff
                              ? Factory.TiffResizingProcessor.ProcessFile(options)
                              : Factory.PdfResizingProcessor.ProcessFile(options);
               }
            }
         }
         catch (ThreadAbortException)
         {
            // ResetAbort stops the abort from being raised again at the end of the catch, so the
            // worker returns the Canceled status normally.
            Thread.ResetAbort();
            status.SetStatus(ResizingErrorCodes.Canceled, "Task Canceled");
            Log.Warning(status.ToString());
         }
         catch (Exception ex)
         {
            Log.Error(ex.ToLogMessage());
            status.SetException(ex);
         }

         return status;
      },
                                  Options,
                                  cancellationToken,
                                  TaskCreationOptions.LongRunning,
                                  TaskScheduler.Default)
               .ContinueWith(task =>
               {
                  // The continuation builds its own status and copies the worker's result into it,
                  // so every outcome arrives as a ResultStatus rather than as an exception.
                  var resultStatus = new ResultStatus(ResizingErrorCodes.AllPagesResized, "All pages were resized");
                  try
                  {
                     // Reading Result on a faulted or canceled task throws AggregateException, which
                     // the catch below classifies as cancel or error.
                     resultStatus.Copy(task.Result);
                     if (task.Status == TaskStatus.Faulted)
                     {
                        resultStatus.SetException(task.Exception);
                     }
                  }
#pragma warning disable CA1031
                  catch (Exception ex)
#pragma warning restore CA1031
                  {
                     // Only an aggregate holding a thread abort or a task cancellation counts as
                     // Canceled; anything else is recorded as an error.
                     if (ex is AggregateException aex && aex.InnerExceptions.Count > 0 &&
                         aex.InnerExceptions.Any(ie => ie is ThreadAbortException or TaskCanceledException))
                     {
                        resultStatus.SetStatus(ResizingErrorCodes.Canceled, "Task Canceled");
                        Log.Warning(resultStatus.ToString());
                     }
                     else
                     {
                        resultStatus.SetException(ex);
                        Log.Error(resultStatus.ToString());
                     }
                  }

                  // A full collection is forced after every file, whatever the outcome.
                  GC.Collect();
                  return resultStatus;
               });
   }

   public ResultStatus ResizeImageSync(string path)
   {
      // The token comes from a source that is never canceled, so this call cannot be canceled;
      // Result blocks the caller until the continuation has produced its status.
      var task = ResizeImageAsync(path, new CancellationTokenSource().Token);
      return task.Result;
   }

   private static FileType GetFileType(string path)
   {
      // Lowercasing lets .PDF or .TIF match; no extension, or any extension other than .pdf, .tif
      // and .tiff, yields Other.
      string ext = Path.GetExtension(path).ToLowerInvariant();
      if (string.IsNullOrEmpty(ext))
      {
         return FileType.Other;
      }

      if (ext == PdfExtension)
      {
         return FileType.Pdf;
      }

      return TiffExtensions.Contains(ext) ? FileType.Tiff : FileType.Other;
   }
}
