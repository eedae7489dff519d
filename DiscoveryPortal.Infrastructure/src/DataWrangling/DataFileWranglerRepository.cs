/*
 * Adapts the wrangler API's filter template read and save calls to the portal's domain result
 * types. On read, each excluded filetype becomes its type string with the first character
 * upper-cased; on save, such strings are turned back into filetype values. Each API call runs on a
 * task that is waited on at once, so the caller blocks until it completes. API errors are
 * flattened into one CSV string via GetErrorCsv(true), while warnings are passed through as they
 * are.
 */
using Data.Wrangler.API.Common;
using Data.Wrangler.API.DataObjects;
using Data.Wrangler.API.Interfaces;
using DiscoveryPortal.Domain.DataWrangling;
using DiscoveryPortal.Domain.DataWrangling.Configs;
using DiscoveryPortal.Domain.DataWrangling.Results;
using DiscoveryPortal.Infrastructure.Util;
using System.Linq;
using System.Threading.Tasks;

namespace DiscoveryPortal.Infrastructure.DataWrangling
{
    public class DataFileWranglerRepository : IDataFileWranglerRepository
    {
        private readonly IDataFileWrangler dataFileWrangler;

        public DataFileWranglerRepository(IDataFileWrangler dataFileWrangler)
        {
            this.dataFileWrangler = dataFileWrangler;
        }

        public RetrieveWranglerFilterTemplateResult RetrieveFilterTemplateFileContents(string filePath)
        {
            // The call runs on a thread-pool task and Wait blocks the current thread, so an
            // exception thrown inside the API call surfaces from Wait wrapped in an
            // AggregateException.
            Task<Data.Wrangler.API.Results.RetrieveFilterTemplateResult> retrieveFilterTemplateTask =
                Task<Data.Wrangler.API.Results.RetrieveFilterTemplateResult>.Factory.StartNew(() =>
                    dataFileWrangler.RetrieveFilterTemplateFileContents(filePath)
                );

            retrieveFilterTemplateTask.Wait();

            var retrieveFilterTemplateResult = retrieveFilterTemplateTask.Result;

            // When FilterTemplateData is null, the null-conditional chain yields null and the ??
            // supplies an empty list, so the result never carries a null filetype list; StartDate
            // and EndDate are null in that case.
            var filetypesToExclude = retrieveFilterTemplateResult.FilterTemplateData?.FiletypesToExclude
                .Select(f => f.TypeString().ToUpperFirstChar())
                .ToList() ?? new System.Collections.Generic.List<string>();

            return new RetrieveWranglerFilterTemplateResult(
                retrieveFilterTemplateResult.Success,
                retrieveFilterTemplateResult.Errors.GetErrorCsv(true),
                retrieveFilterTemplateResult.Warnings,
                filetypesToExclude,
                retrieveFilterTemplateResult.FilterTemplateData?.StartDate,
                retrieveFilterTemplateResult.FilterTemplateData?.EndDate
            );
        }

        public SaveWranglerDataFileResult SaveFilterTemplateFile(SaveFilterTemplateFileConfiguration templateFileConfig)
        {
            // Upper-casing the first character first means strings in the form
            // RetrieveFilterTemplateFileContents returns, and lower-case variants of them, reach
            // TypeStringToFiletype in the same shape.
            var filetypesToExclude = templateFileConfig.FiletypesToExclude
                .Select(f => ApiUtilities.TypeStringToFiletype(f.ToUpperFirstChar()))
                .ToList();

            var filterTemplateData = new FilterTemplateData()
            {
                EndDate = templateFileConfig.EndDate,
                StartDate = templateFileConfig.StartDate,
                FiletypesToExclude = filetypesToExclude
            };

            // Overwrite is passed to the API unchanged, so whether an existing file at FilePath is
            // replaced is decided there.
            Task<Data.Wrangler.API.Results.SaveDataFileResult> saveTemplateDataTask =
                Task<Data.Wrangler.API.Results.SaveDataFileResult>.Factory.StartNew(() =>
                    dataFileWrangler.SaveFilterTemplateFile(filterTemplateData, templateFileConfig.FilePath, templateFileConfig.Overwrite)
                );

            saveTemplateDataTask.Wait();

            var saveDataFileResult = saveTemplateDataTask.Result;

            // FileName and FileSize are copied from the API result as it reports them.
            return new SaveWranglerDataFileResult(
                saveDataFileResult.Success,
                saveDataFileResult.Errors.GetErrorCsv(true),
                saveDataFileResult.Warnings,
                saveDataFileResult.FileName,
                saveDataFileResult.FileSize
            );
        }
    }
}
