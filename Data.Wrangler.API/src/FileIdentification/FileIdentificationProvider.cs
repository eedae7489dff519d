/*
 * Adapts a FileIdentificationEngine to IFileIdentificationProvider: each call runs the engine on
 * the path, then copies the engine's resulting properties into a new FileTypeIdentificationResult.
 */
using Data.Wrangler.API.Enums;
using Data.Wrangler.API.Interfaces.FileIdentification;

namespace Data.Wrangler.API.FileIdentification
{
   public class FileIdentificationProvider : IFileIdentificationProvider
   {
      private readonly FileIdentificationEngine _fileEngine;

      public FileIdentificationProvider()
      {
         _fileEngine = new FileIdentificationEngine();
      }

      public FileTypeIdentificationResult IdentifyFileType(string filePath, Filetype filetype)
      {
         // The findings are read back from the engine's properties afterwards, so this call must
         // come first; the result reflects the latest call on this provider's single engine.
         _fileEngine.IdentifyFileType(filePath, filetype);
         return new FileTypeIdentificationResult
         {
            Filetype = _fileEngine.Filetype,
            FileTypeId = _fileEngine.FileTypeId,
            FileTypeDescription = _fileEngine.FileTypeDescription,
            MimeType = _fileEngine.MimeType,
            IsWipedData = _fileEngine.IsWipedData,
            DetectedExtensions = _fileEngine.Extensions
         };
      }
   }
}
