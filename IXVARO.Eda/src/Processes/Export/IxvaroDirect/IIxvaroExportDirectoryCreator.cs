/*
 * Creates an output directory from export and home directories, returning a string.
 */
namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    public interface IIxvaroExportDirectoryCreator
    {
        string CreateOutputDirectory(string exportDirectory, string homeDir);
    }
}
