/*
 * Runs the language identification activity by fetching a LanguageIdentificationProcessor from the
 * base class and executing it, with logging kept in one file.
 */
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Processes.LanguageIdentification
{
    public class LanguageIdentificationProcess : MeteredProgressProcessBase
    {
        public LanguageIdentificationProcess(IEdaCase edaCase, ProcessConfig config) : base(edaCase, config)
        {
        }

        protected override Activities Activity => Activities.Languages;

        /// <summary>
        /// Sealed, so derived processes cannot turn the single log file off again.
        /// </summary>
        protected sealed override bool WriteToSingleLogFile => true;

        protected override void ExecuteProcess()
        {
            var processor = GetAgentProcessor<LanguageIdentificationProcessor>();
            processor.Execute();
        }
    }
}
