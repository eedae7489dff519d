using IXVARO.EdaData;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Processes.Ocr
{
    /// <inheritdoc />
    public class OcrByContainerProcess : OcrProcess
    {
        /// <inheritdoc />
        public OcrByContainerProcess(IEdaCase edaCase, ProcessConfig config) : base(edaCase, config)
        {
        }

        /// <inheritdoc />
        protected override Activities Activity => Activities.OcrContainers;

        /// <inheritdoc />
        protected override EdaData.Processes OcrProcessType => EdaData.Processes.OcrContainers; 
    }
}
