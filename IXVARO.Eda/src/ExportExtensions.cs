using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.Eda.Models;
using IXVARO.Eda.Util;
using IXVARO.EdaRepository;
using IXVARO.EdaData.Exports;

namespace IXVARO.Eda
{
    /// <summary>
    ///     Defines Extension Methods to the EdaCase DataObject.
    /// </summary>
    public static class ExportExtensions
    {
        /// <summary>
        /// Gets the error.
        /// </summary>
        /// <param name="export">The export.</param>
        /// <returns></returns>
        public static Exception GetError(this Export export)
        {
            // Returns null when no error is stored.
            if (!String.IsNullOrEmpty(export.InnerError))
            {
                return SerializationHelper.DeSerializeExceptionFromBase64(export.InnerError);
            }
            
            return null;
        }

        public static ExportConfig GetExportConfig(this Export export)
        {
            // A blank config yields a default ExportConfig rather than an error.
            if (!string.IsNullOrWhiteSpace(export.InnerConfig))
            {
                return ExportConfig.Deserialize(export.InnerConfig);
            }
            else
            {
                return new ExportConfig();
            }
        }

        public static ExportDetail GetExportDetail(this Export export)
        {
            if (string.IsNullOrEmpty(export.InnerDetail))
                return new ExportDetail();

            return ExportDetail.Deserialize(export.InnerDetail);
        }

        /// <summary>
        /// Saves the exception in the inner error.
        /// </summary>
        /// <param name="export">Export.</param>
        /// <param name="ex">Exception.</param>
        public static void SetError(this Export export, Exception ex)
        {
            export.InnerError = SerializationHelper.SerializeExceptionToBase64(ex);
        }

        /// <summary>
        /// Gets the export config as an xml string but blanks out the customer-specific
        /// info from the eda case
        /// </summary>
        /// <param name="export"></param>
        /// <returns></returns>
        public static string GetExportProfileString(this Export export)
        {
            // Case-specific fields are blanked so the profile can be reused in another case.
            ExportConfig ec = export.GetExportConfig();
            ec.ExportDirectory = "";
            ec.NumberingSeed = "";
            ec.IxvaroCaseName = "";
            ec.IxvaroCaseIni = "";

            ec.IncludedTagIds = new List<int>();
            ec.ExcludedTagIds = new List<int>();

            return ExportConfig.Serialize(ec, true);
        }

        /// <summary>
        /// Loads settings from the export profile string into the export config.
        /// During this load, it retains the old case-specific bits that existed
        /// before (So that they're not overwritten/lost during the load).
        /// </summary>
        /// <param name="export"></param>
        /// <param name="configXml"></param>
        public static void LoadExportProfileString(this Export export, string configXml)
        {
            ExportConfig newConfig = ExportConfig.Deserialize(configXml);
            ExportConfig currentConfig = export.GetExportConfig();

            // Case-specific values are kept from the current config, and everything else comes
            // from the profile.
            newConfig.ExportDirectory = currentConfig.ExportDirectory;
            newConfig.NumberingSeed = currentConfig.NumberingSeed;
            newConfig.OriginalNumberingSeed = currentConfig.OriginalNumberingSeed;
            newConfig.IxvaroCaseIni = currentConfig.IxvaroCaseIni;
            // IxvaroCaseName is set from IxvaroCaseIni, not from the current name.
            newConfig.IxvaroCaseName = currentConfig.IxvaroCaseIni; // for backwards compatibility. 
            newConfig.IncludedTagIds = currentConfig.IncludedTagIds;
            newConfig.ExcludedTagIds = currentConfig.ExcludedTagIds;

            export.SetExportConfig(newConfig);
        }

        public static void SetExportConfig(this Export export, ExportConfig exportConfig)
        {
            export.InnerConfig = ExportConfig.Serialize(exportConfig, true);
        }

        internal static void CopyConfigTo(this Export currentExport, Export target)
        {

            // Save off directory to preserve...
            var exportDir = target.GetExportConfig().ExportDirectory;

            var currentConfig = currentExport.GetExportConfig();
            currentConfig.ExportDirectory = exportDir;

            target.InnerConfig = ExportConfig.Serialize(currentConfig, true);
        }

        internal static void SetExportDetail(this Export export,
            ExportDetail exportDetail)
        {
            export.InnerDetail = ExportDetail.Serialize(exportDetail);
        }

    }
}
