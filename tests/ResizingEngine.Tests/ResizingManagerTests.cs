using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ResizingEngine;
using ResizingEngine.DataObjects;
using Xunit;

namespace ResizingEngine.Tests
{
    public class ResizingManagerTests : IDisposable
    {
        private readonly string workDir = Path.Combine(Path.GetTempPath(), "021-" + Guid.NewGuid().ToString("N"));

        public ResizingManagerTests()
        {
            Directory.CreateDirectory(workDir);
        }

        public void Dispose()
        {
            Directory.Delete(workDir, true);
        }

        /// <summary>
        /// The TIFF and PDF processors set the Aspose licence by file name when first used; no
        /// licence file ships, so the resize is refused there and the file is left as it was.
        /// </summary>
        [Fact]
        public void OversizeTiffStopsAtTheLicence()
        {
            // Pages of 18 x 24 and 9 x 12 inches (1-bit, 10 dpi): both are over 8.5 x 11.
            string path = Path.Combine(workDir, "TwoPagesOversize.tif");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "TwoPagesOversize.tif"), path);
            byte[] before = File.ReadAllBytes(path);

            ResultStatus result = new ResizingManager(new ResizingOptions(1)).ResizeImageSync(path);

            Assert.Equal(ResizingErrorCodes.Exception, result.Error);
            Assert.Equal("Cannot find license 'Aspose.Total.NET.lic'.", result.Description);
            Assert.Equal(before, File.ReadAllBytes(path));
        }

        [Fact]
        public void CancelWhileWaitingForTheOptionsEndsAsCanceled()
        {
            // Another resize on the same options holds them; this one is cancelled while it waits.
            var options = new ResizingOptions(1);
            var cancel = new CancellationTokenSource();
            Task<ResultStatus> task;
            lock (options)
            {
                task = new ResizingManager(options).ResizeImageAsync(Path.Combine(workDir, "page.tif"), cancel.Token);
                Thread.Sleep(500);
                cancel.Cancel();
            }

            Assert.True(task.Wait(10000), "The resize did not end.");
            Assert.Equal(ResizingErrorCodes.Canceled, task.Result.Error);
        }

        [Fact]
        public void UnsupportedFilesReportAnException()
        {
            ResultStatus other = new ResizingManager(new ResizingOptions(1)).ResizeImageSync(Path.Combine(workDir, "page.png"));
            Assert.Equal(ResizingErrorCodes.Exception, other.Error);
            Assert.Contains("is not supported", other.Description);
        }
    }
}
