/*
 * Carries one identification outcome to callers. The constructor starts DetectedExtensions as an
 * empty list, which FileIdentificationProvider's object initializer then replaces with the
 * engine's value.
 */
using System.Collections.Generic;
using Data.Wrangler.API.Enums;

namespace Data.Wrangler.API.FileIdentification
{
   public class FileTypeIdentificationResult
   {
      public FileTypeIdentificationResult()
      {
         DetectedExtensions = new List<string>();
      }

      public IList<string> DetectedExtensions { get; set; }
      public Filetype Filetype { get; set; }
      public string FileTypeDescription { get; set; }
      public int FileTypeId { get; set; }
      public bool IsWipedData { get; set; }
      public string MimeType { get; set; }
   }
}
