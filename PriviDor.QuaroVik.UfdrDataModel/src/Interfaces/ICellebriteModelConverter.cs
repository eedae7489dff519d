using System.Threading;
using System.Xml.Linq;
using PriviDor.QuaroVik.FileSystems.Cellebrite;
using PriviDor.QuaroVik.UfdrDataModel.Configuration;

namespace PriviDor.QuaroVik.UfdrDataModel.Interfaces
{
    /// <summary>
    /// Interface for parsing Cellebrite XML chunks into strongly-typed model objects.
    /// </summary>
    public interface ICellebriteModelConverter
    {
        /// <summary>
        /// Reads the specified XML element, parses it into the appropriate model object,
        /// and populates properties based on available phone metadata.
        /// </summary>
        /// <param name="modelElement">The XML element to read.</param>
        /// <param name="chunkFile">The chunk file metadata.</param>
        /// <param name="ufdrOptions">UFDR-specific parsing options such as phone number or tool info.</param>
        /// <param name="processCancel">Cancellation token to support graceful aborts.</param>
        /// <returns>A populated artifact object, or its typed interface equivalent.</returns>
        UfdrResponse ReadXmlToObject(
            XElement modelElement,
            CellebriteChunkFile chunkFile,
            UfdrOptions ufdrOptions,
            CancellationToken processCancel);
    }
}
