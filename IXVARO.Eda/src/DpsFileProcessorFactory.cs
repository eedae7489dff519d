using IXVARO.Dps;
using IXVARO.EdaCommon;

namespace IXVARO.Eda;

/// <summary>
/// Instantiates DpsFileProcessor objects
/// </summary>
public static class DpsFileProcessorFactory
{
    /// <summary>
    /// Creates a DpsFileProcessor
    /// </summary>
    /// <param name="expander">An FileExpander instance that points to the LibraryLocation and is configured to include Decryption</param>
    /// <param name="processFlags">The SubProcessingFlags LA Dps Subprocessing options to apply</param>
    /// <param name="maxInputBuffer">The maximum size of a file in bytes to buffer before switching to File Scheme access</param>
    /// <returns>A configured Dps DpsFileProcessor</returns>
    public static IDpsFileProcessor Create(FileExpander expander, SubProcessFlags processFlags, int maxInputBuffer) =>
        new DpsFileProcessor(expander, processFlags, maxInputBuffer);
}
