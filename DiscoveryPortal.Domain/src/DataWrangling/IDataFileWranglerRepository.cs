/*
 * Reads a filter template file's contents by path and saves one from a configuration, each
 * returning a result object.
 */
using DiscoveryPortal.Domain.DataWrangling.Configs;
using DiscoveryPortal.Domain.DataWrangling.Results;

namespace DiscoveryPortal.Domain.DataWrangling;

public interface IDataFileWranglerRepository
{
    RetrieveWranglerFilterTemplateResult RetrieveFilterTemplateFileContents(string filePath);

    SaveWranglerDataFileResult SaveFilterTemplateFile(SaveFilterTemplateFileConfiguration templateFileConfig);
}
