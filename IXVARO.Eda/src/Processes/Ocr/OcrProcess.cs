/*
 * Runs OCR by fetching an OcrProcessor, copying this process's Activity and OcrProcessType onto it
 * and then executing it. Subclasses override those two virtual members to run the same flow
 * against another queue, as the container variant does.
 */
using System;
using IXVARO.EdaData;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Processes.Ocr
{
    /// <inheritdoc />
    public class OcrProcess : ProcessBase
    {
        /// <inheritdoc />
        public OcrProcess(IEdaCase edaCase, ProcessConfig config) : base(edaCase, config)
        {
        }

        /// <inheritdoc />
        protected override Activities Activity => Activities.Ocr;

        /// <summary>
        /// Defined process type
        /// </summary>
        protected virtual EdaData.Processes OcrProcessType => EdaData.Processes.OCR;

        /// <inheritdoc />
        protected override void ExecuteProcess()
        {
            var processor = GetAgentProcessor<OcrProcessor>();

            // Both values must be set before Execute, because the processor filters its queue by
            // OcrProcessType and tags exceptions and OCR calls with Activity.
            processor.Activity = Activity;
            processor.OcrProcessType = OcrProcessType;
            processor.Execute();
        }

        /// <summary>
        /// Calls to this method exist only in DEBUG builds. It makes the default logger a composite
        /// that also writes to the debug writer, and echoes Debug output to the console.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void SetupLogging()
        {
            var logger1 = VELMELIA.Logging.Log.Logger.Default;
            var logger2 = VELMELIA.Logging.Log.LogTargetFactory.CreateDebugWriterLogTarget();
            var newlogger = VELMELIA.Logging.Log.LogTargetFactory.CreateCompositeLogTarget(logger1, logger2);
            VELMELIA.Logging.Log.Logger.Default = newlogger;
            System.Diagnostics.Debug.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(Console.Out));
        }
    }
}
