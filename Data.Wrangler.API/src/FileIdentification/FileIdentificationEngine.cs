using System.Collections.Generic;
using System.Linq;
using Data.Wrangler.API.Enums;
using TalleTia.FileInvestigator;

namespace Data.Wrangler.API.FileIdentification
{
   /// <summary>
   /// Wrapper around the File Investigator engine: identifies one file by content and keeps the
   /// result in its properties until the next call.
   /// </summary>
   public class FileIdentificationEngine
   {
      private const AnalysisStagesOptions StandardStages = AnalysisStagesOptions.PreAnalysis | AnalysisStagesOptions.Signature | AnalysisStagesOptions.Directory | AnalysisStagesOptions.Template | AnalysisStagesOptions.Extrapolate;

      /// <summary>
      /// File type number reported by the engine for wiped data.
      /// </summary>
      private const int WipedDataFileType = 0x1007;

      private readonly Engine _engine;
      private readonly FileTypeDescriptions _fileTypeDescriptions;

      public FileIdentificationEngine()
      {
         _engine = new Engine
         {
            Key = GetLicenseKey(),
            AddDirectories = AddDirectoriesOptions.OFF,
            AddChecksumHash = AddChecksumHashOptions.None,
            TextFileSearchDepth = 1,
            GetDetails = GetDetailsOptions.OFF,
            ProcessFlags = ProcessFlagsOptions.Limbo | ProcessFlagsOptions.ExtendedSectionChecks | ProcessFlagsOptions.JustIdentify,
            AnalysisStages = StandardStages
         };
         _fileTypeDescriptions = new FileTypeDescriptions();
      }

      public IList<string> Extensions { get; private set; } = new List<string>();

      public Filetype Filetype { get; private set; }

      public string FileTypeDescription { get; private set; }

      public int FileTypeId { get; private set; }

      public bool IsWipedData { get; private set; }

      public string MimeType { get; private set; }

      /// <summary>
      /// The engine's licence key. None is held here (the key is blank).
      /// </summary>
      public static string GetLicenseKey()
      {
         return string.Empty;
      }

      /// <summary>
      /// Identifies the file by content and maps the engine's type code to a category. A failing
      /// engine call throws and the properties keep the previous result; <paramref name="filetype"/>
      /// (the category by extension) stands until the engine has answered.
      /// </summary>
      public void IdentifyFileType(string filePath, Filetype filetype)
      {
         Filetype = filetype;
         var errCode = _engine.IdentifyFileNET(filePath);
         if (errCode != ErrorReturnCodes.Success)
         {
            throw new FileIdentificationException((int)errCode);
         }

         var fileTypeId = _engine.DescriptionNumber;
         Filetype = fileTypeId.MapFileTypeIdToFiletype(filePath, out var actualMappedTypeId);
         var desc = _fileTypeDescriptions.GetDescriptionStruct(actualMappedTypeId);
         FileTypeId = actualMappedTypeId;
         FileTypeDescription = desc.DescriptionName;
         MimeType = desc.MimeType;
         IsWipedData = fileTypeId == WipedDataFileType;
         Extensions = desc.Extensions?.ToList() ?? new List<string>();
      }
   }
}
