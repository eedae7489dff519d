using IXVARO.Eda.Processes.Export.IxvaroDirect.Interop;
using IXVARO.Eda.Models;
using IXVARO.EdaData.Exports;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    using Export = IXVARO.EdaData.Exports.Export;

    /// <summary>
    /// Builds the config first and then the writer from it; the writer needs both the IXVARO case and
    /// that config.
    /// </summary>
    public interface IIxvaroDocumentWriterFactory
    {
        /// <summary>
        /// Creates a writer that knows how to write documents and folders to a session, using the specified config
        /// </summary>
        /// <param name="ixvaroCase">IXVARO Case to be exported</param>
        /// <param name="writerConfig">Configuration to drive the writer creation</param>
        IIxvaroDocumentWriter CreateDocumentWriter(IIxvaroCase ixvaroCase, IxvaroDocumentWriterConfig writerConfig);

        /// <summary>
        /// Creates a config object to be used when creating a document writer
        /// </summary>
        /// <param name="edaCase">EDA Case that is exporting</param>
        /// <param name="agentUid">Unique identifier of the agent performing the export</param>
        /// <param name="export">Export with configuration settings to specify properties in the resulting IXVARO Case</param>
        IxvaroDocumentWriterConfig CreateIxvaroDocumentWriterConfig(IEdaCase edaCase, string agentUid, Export export);
    }
}
