/*
 * Turns domain report settings into the report wrangler's file data, grouped by Filetype, and asks
 * the wrangler API to write source-selection reports. Both public methods follow the same path.
 * GetFileDataByFiletype converts each group, and MetadataToFileData converts each entry. The API
 * call then runs on a thread-pool task while the caller's thread blocks until it ends. The API
 * result becomes a domain result, and on failure its path list points to the log directory instead
 * of to report files.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DiscoveryPortal.Common;
using static DiscoveryPortal.Common.Paths;
using DiscoveryPortal.Domain.DataWrangling;
using DiscoveryPortal.Domain.DataWrangling.Configs;
using DiscoveryPortal.Domain.DataWrangling.DataObjects;
using DiscoveryPortal.Domain.DataWrangling.Results;
using DiscoveryPortal.Infrastructure.Util;
using Data.Wrangler.API.Enums;
using Data.Wrangler.API.Interfaces;
using Data.Wrangler.API.Interfaces.DataObjects;
using Data.Wrangler.API.Common;
using Data.Wrangler.API.DataObjects;
using Data.Wrangler.API.Results;

namespace DiscoveryPortal.Infrastructure.DataWrangling
{
    internal class ReportWranglerRepository : IReportWranglerRepository
    {
        /// <summary>
        /// Each template is handed to the API as is, and the API fills the {0} format item. The
        /// yyyyMMdd_HHmmss format gives names that sort by time and carry no separators that a file
        /// name cannot hold.
        /// </summary>
        private const string SourceSelectionFiletypeReportNameTemplate =
            "SourceSelectionFiletypeReport_{0:yyyyMMdd_HHmmss}.pdf";
        private const string SourceSelectionMetadataReportNameTemplate =
            "SourceSelectionMetadataReport_{0:yyyyMMdd_HHmmss}.csv";

        private readonly IReportWrangler reportWrangler;

        public ReportWranglerRepository(IReportWrangler reportWrangler)
        {
            this.reportWrangler = reportWrangler;
        }

        /// <summary>
        /// Converts before starting the task, so a bad filetype key or a duplicate key throws on
        /// the caller's thread and not inside the task.
        /// </summary>
        public CreateWranglerReportResult CreateSourceSelectionFiletypeReport(SourceSelectionReportConfiguration reportConfig)
        {
            var reportPath = reportConfig.ReportPath;
            var fileDataByFiletype = GetFileDataByFiletype(reportConfig.FileMetadataByFiletype);

            var task = Task<CreateReportResult>.Factory.StartNew(() =>
            {
                return reportWrangler.CreateSourceSelectionFiletypeReport(fileDataByFiletype, reportPath,
                    SourceSelectionFiletypeReportNameTemplate, true, false);
            });

            // Wait blocks the calling thread until the API returns, and any exception the API
            // throws comes back wrapped in an AggregateException.
            task.Wait();
            
            var apiResult = task.Result;
            
            // The error collection is flattened to one string, and warnings pass through
            // unchanged.
            return new CreateWranglerReportResult(apiResult.Success, apiResult.Errors.GetErrorCsv(true),
                apiResult.Warnings, CreateReportFullPaths(apiResult));
        }

        public CreateWranglerReportResult CreateSourceSelectionMetadataReport(SourceSelectionReportConfiguration reportConfig)
        {
            var reportPath = reportConfig.ReportPath;
            var fileDataByFiletype = GetFileDataByFiletype(reportConfig.FileMetadataByFiletype);

            var task = Task<CreateReportResult>.Factory.StartNew(() =>
            {
                return reportWrangler.CreateSourceSelectionMetadataReport(fileDataByFiletype, reportPath,
                    SourceSelectionMetadataReportNameTemplate, true, false);
            });

            task.Wait();
            
            var apiResult = task.Result;

            return new CreateWranglerReportResult(apiResult.Success, apiResult.Errors.GetErrorCsv(true),
                apiResult.Warnings, CreateReportFullPaths(apiResult));
        }

        /// <summary>
        /// A failed run has no report files, so the log directory is returned as the one path,
        /// giving callers a place to look.
        /// </summary>
        private static IEnumerable<string> CreateReportFullPaths(CreateReportResult apiResult)
        {
            if (!apiResult.Success)
            {
                return new List<string>  { LogFileDirectory.FullPath };
            }

            return apiResult.GetReportFilesFullPaths();
        }

        /// <summary>
        /// Each string key has its first character raised to upper case and is then parsed to a
        /// Filetype. Keys that differ only in the case of their first letter, such as "pst" and
        /// "Pst", become the same Filetype, and the second Add throws ArgumentException. An empty
        /// input gives an empty dictionary.
        /// </summary>
        private static IDictionary<Filetype, IList<IFileData>> GetFileDataByFiletype(
            IDictionary<string, IList<FileMetadata>> fileMetadataByFiletype)
        {
            IDictionary<Filetype, IList<IFileData>> fileDataByFiletype = new Dictionary<Filetype, IList<IFileData>>();
            
            foreach (var filetypeString in fileMetadataByFiletype.Keys)
            {
                var filetype = Data.Wrangler.API.Common.ApiUtilities.TypeStringToFiletype(filetypeString.ToUpperFirstChar());

                var fileData =
                    fileMetadataByFiletype[filetypeString].Select(MetadataToFileData).ToList();
                
                fileDataByFiletype.Add(filetype, fileData);
            }

            return fileDataByFiletype;
        }

        private static IFileData MetadataToFileData(FileMetadata metadata)
        {
            // The FileData constructor takes the extension-based type. The Filetype property is
            // parsed separately from metadata.Filetype, so the two can differ.
            var filetypeByExtension = ApiUtilities.TypeStringToFiletype(metadata.FiletypeByExtension.ToUpperFirstChar());
            
            var fileData = new FileData(filetypeByExtension)
            {
                AlreadyAccessed = metadata.AlreadyAccessed,
                Attributes = metadata.Attributes,
                CreationTime = metadata.CreationTime,
                Custodian = metadata.Custodian,
                FileCopyRoot = metadata.FileCopyRoot,
                Filetype = ApiUtilities.TypeStringToFiletype(metadata.Filetype.ToUpperFirstChar()),
                FullPath = metadata.FullPath,
                IdentifiedDescription = metadata.IdentifiedDescription,
                IdentifiedExtensions = metadata.IdentifiedExtensions,
                IsReadOnly = metadata.IsReadOnly,
                LastAccessTime = metadata.LastAccessTime,
                LastWriteTime = metadata.LastWriteTime,
                Size = metadata.Size
            };

            return fileData;
        }
    }
}
