/*
 * Identifies the type of the file at a path, with a Filetype passed alongside.
 */
using Data.Wrangler.API.Enums;
using Data.Wrangler.API.FileIdentification;


namespace Data.Wrangler.API.Interfaces.FileIdentification
{
    // ReSharper disable once InconsistentNaming
    public interface IFileIdentificationProvider
    {
        FileTypeIdentificationResult IdentifyFileType(string filePath, Filetype filetype);
    }
}
