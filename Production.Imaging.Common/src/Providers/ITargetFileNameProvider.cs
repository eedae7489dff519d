/*
 * TargetFileOptions.GetFileName calls this, rejects blank results, then adds directory and
 * extension.
 */
using Production.Imaging.Common.Enums;
using Production.Imaging.Common.Models;

namespace Production.Imaging.Common.Providers
{
    public interface ITargetFileNameProvider
    {
        string CreateFileName(string path, string sourceName, TargetFilePagesType fileType);
    }
}
