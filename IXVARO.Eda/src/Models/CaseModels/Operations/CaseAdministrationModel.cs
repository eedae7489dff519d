using System;
using System.Collections.Generic;
using System.IO;
using IXVARO.Eda.Models.Management;
using IXVARO.EdaData;
using IXVARO.EdaRepository.CaseRepos.Operations;
using static VELMELIA.GenUtils.Extensions.StringExtensions;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Defines the CaseAdministrationModel class for managing administration of a IXVARO review case.
    /// </summary>
    internal sealed class CaseAdministrationModel : ICaseAdministrationModel
    {
        private readonly IEdaCase EdaCase;
        private readonly ICasePropertiesRepository PropertiesRepo;
        internal CaseAdministrationModel(IEdaCase edaCase, ICasePropertiesRepository casePropertiesRepository)
        {
            EdaCase = edaCase;
            PropertiesRepo = casePropertiesRepository;
        }
        /// <summary>
        /// Retrieves case properties for the specified names.
        /// </summary>
        /// <param name="propertyNames">An enumeration of property names to retrieve.</param>
        /// <returns>A collection of CaseProperty objects matching the specified names.</returns>
        public ICollection<CaseProperty> GetCaseProperties(IEnumerable<string> propertyNames)
        {
            return PropertiesRepo.GetProperties(propertyNames);
        }
        /// <summary>
        /// Gets the raw value of a case property by property name.
        /// </summary>
        /// <param name="propertyName">The name of the property to retrieve.</param>
        /// <returns>The raw string value of the specified property.</returns>
        public string GetRawPropertyValue(string propertyName)
        {
            return PropertiesRepo.GetRawPropertyValue(propertyName);
        }
        /// <summary>
        /// Determines whether the maximum number of agents for the specified activity has already been exceeded.
        /// </summary>
        /// <param name="activity">The activity to check.</param>
        /// <returns>True if the maximum has been exceeded for this activity.</returns>
        public bool IsAgentMaxExceededForActivity(Activities activity)
        {
            // Strict comparison: the count of running agents may equal the configured maximum
            // without the limit counting as exceeded. With a max of 4, four running agents return
            // false and five return true.
            Func<int, int, bool> func = delegate(int running, int max) { return running > max; };
            return CheckAgentMaxForActivity(activity, func);
        }
        /// <summary>
        /// Ensures that a case directory can be found and is writable.  If not, appropriate exception will be thrown.
        /// </summary>
        public void ValidateDirectories()
        {
            // Existence is checked first so that a missing directory raises
            // DirectoryNotFoundException rather than a permission error.
            if (!Directory.Exists(EdaCase.HomeDir))
                throw new DirectoryNotFoundException("Case directory not found at: " + EdaCase.HomeDir);

            if (!PathUtils.CanWrite(EdaCase.HomeDir))
                throw new UnauthorizedAccessException(
                    "The current account does not have write permission (required) to the case directory located at: "
                    + EdaCase.HomeDir);
        }
        /// <summary>
        /// Determines whether the maximum number of agents for the specified activity will be exceeded.
        /// </summary>
        /// <param name="activity">The activity to check.</param>
        /// <returns>True if the maximum will potentially be exceeded when assigned this activity.</returns>
        public bool WillAgentMaxBeExceededForActivity(Activities activity)
        {
            // Inclusive comparison, so a new agent is refused once running agents reach the
            // maximum. With a max of 4, four running agents already return true, because starting
            // one more would make five.
            Func<int, int, bool> func = delegate(int running, int max) { return running >= max; };
            return CheckAgentMaxForActivity(activity, func);
        }
        /// <summary>
        /// Delegates to the case repository to write all properties to the database.
        /// </summary>
        /// <param name="properties">The properties container for updating.</param>
        public void WriteAllPropertiesToRepository(CaseProperties properties)
        {
            var props = properties.GetCaseProperties();
            PropertiesRepo.AddProperties(props);
        }
        private bool CheckAgentMaxForActivity(Activities activity, Func<int, int, bool> func)
        {
            // The running counts come from the environment's case listings, so an unset
            // environment fails here before any property is read.
            if (null == EdaCase.EdaEnvironment)
                throw new NullReferenceException("No parent management store has been set");

            // Activities outside every group below keep a max of 0 and so are never limited.
            int max = 0;
            // An unset or unparsable property value also gives 0 through ToIntOrDefault, which
            // turns off the limit for that group.
            if (activity.IsAnalysisActivityType())
                max = EdaCase.Admin.GetRawPropertyValue("MaxAnalysisAgents").ToIntOrDefault();
            else if (activity == Activities.ConvertToIXVARO || activity == Activities.ConvertToIXVAROPreserveID)
                max = EdaCase.Admin.GetRawPropertyValue("EDLCompatibilityMaxAgents").ToIntOrDefault();
            else if (activity == Activities.Ocr || activity == Activities.OCRRelativityOCR)
                max = EdaCase.Admin.GetRawPropertyValue("MaxOcrAgents").ToIntOrDefault();
            else if (activity == Activities.Export || activity == Activities.ImageExport ||
                     activity == Activities.ExportCompatibilityReport || activity == Activities.RecoverableExport)
                max = EdaCase.Admin.GetRawPropertyValue("MaxExportAgents").ToIntOrDefault();
            else if (activity == Activities.LoadWithLitIQ || activity == Activities.IndexOnly ||
                     activity == Activities.TextExtract || activity == Activities.PublishToSearch)
                max = EdaCase.Admin.GetRawPropertyValue("NumberOfIndexWorkers").ToIntOrDefault();
            else if (activity == Activities.ConvertToNative || activity == Activities.ConvertToNativePost ||
                     activity == Activities.CreatePivotImage || activity == Activities.ConvertToImageFiles ||
                     activity == Activities.ExportConvertToNativeFromSelection ||
                     activity == Activities.ExportConvertToImageFilesFromSelection)
                max = EdaCase.Admin.GetRawPropertyValue("MaxNearNativeImagingAgents").ToIntOrDefault();

            // Zero means no limit, so the running counts are not queried at all.
            if (max == 0)
                return false;

            int running;
            var counts = EdaCase.EdaEnvironment.CaseListings.GetAgentActivityCounts(EdaCase.Properties.Uuid);

            // Analysis activities share one limit, so the agents of all six analysis and import
            // activities are added together.
            if (activity.IsAnalysisActivityType())
            {
                running = counts.GetValueOrDefault(Activities.AnalyzeLoaded)
                          + counts.GetValueOrDefault(Activities.ImportLitigationIQ)
                          + counts.GetValueOrDefault(Activities.AnalyzeImported)
                          + counts.GetValueOrDefault(Activities.ImportTextImport)
                          + counts.GetValueOrDefault(Activities.ImportLitigationIQImportData)
                          + counts.GetValueOrDefault(Activities.ImportTextImportImportData);
            }
            else if (activity == Activities.ConvertToIXVARO || activity == Activities.ConvertToIXVAROPreserveID)
            {
                running = counts.GetValueOrDefault(Activities.ConvertToIXVARO) +
                          counts.GetValueOrDefault(Activities.ConvertToIXVAROPreserveID);
            }
            else if (activity == Activities.Export || activity == Activities.ImageExport)
            {
                running = counts.GetValueOrDefault(Activities.Export)
                          + counts.GetValueOrDefault(Activities.ImageExport);
            }
            else if (activity == Activities.Ocr || activity == Activities.OCRRelativityOCR)
                running = counts.GetValueOrDefault(Activities.Ocr) + counts.GetValueOrDefault(Activities.OCRRelativityOCR);
            else
            {
                // GetValueOrDefault treats an activity with no running agents as a count of 0.
                running = counts.GetValueOrDefault(activity);
            }

            return func(running, max);
        }
    }
}
