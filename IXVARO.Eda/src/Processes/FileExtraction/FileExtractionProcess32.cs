/*
 * Runs the same extraction against the FileCache32 queue and reports activity StoreCache32; only
 * these two properties differ.
 */
using IXVARO.EdaData;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Processes.FileExtraction
{
    public class FileExtractionProcess32 : FileExtractionProcess
    {
        #region Constructors
        
        public FileExtractionProcess32(IEdaCase edaCase, ProcessConfig config) 
            : base(edaCase, config) { }
        
        #endregion
        
        protected override Activities Activity => Activities.StoreCache32;
        protected override IXVARO.EdaData.Processes ProcessType => IXVARO.EdaData.Processes.FileCache32;
    }
}
