/*
 * Presents one stored export record through the IExport interface. The constructor copies
 * identity, timing and state from the record, converts its type and state, and restores a stored
 * exception. It also counts items through the optional export items model. Profile reads and
 * writes the profile string against the live record on each access, while Documents and Errors
 * create their managers on first use and keep them.
 */
using EdaIntegrationContract;
using EdaIntegrationContract.Exports;
using VELMELIA.GenUtils.Extensions;
using IXVARO.Eda;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Util;
using System;
using EdaExport = IXVARO.EdaData.Exports.Export;
using EdaExportState = IXVARO.EdaData.ExportState;
using EdaExportType = IXVARO.EdaData.ExportType;
using EDI = EdaIntegrationContract;

namespace Ixvaro.EdaIntegration.Exports
{
    public class Export : IExport
    {
        readonly IEdaCase EdaCase;
        ExportDocumentManager exportDocMgr;
        ExportErrorManager exportErrorMgr;
        string name;

        internal Export(IEdaCase edaCase, EdaExport export, IExportItemsModel exportItems = null)
        {
            EdaCase = edaCase;
            Id = export.ID;
            // Name goes through ValidateName, so a record with a blank name makes the constructor
            // throw.
            Name = export.Name;
            Created = export.Created;
            LastRun = export.LastExport;
            RunCount = export.RunCount;
            IxvaroSessionId = export.IxvaroSessionId;
            Config = new ExportConfig(edaCase, export);
            Type = ExportTypeExtensions.FromEda(export.Type);
            State = ExportStateExtensions.FromEda(export.State);
            // Exception stays null unless the record carries a non-empty serialized error.
            if (!string.IsNullOrEmpty(export.InnerError)) 
            {
                Exception = SerializationHelper.DeSerializeExceptionFromBase64(export.InnerError);
            }
            // With no exportItems model, every count is zero.
            TotalDocuments = exportItems?.GetCountOfItemsInExport(export.ID, withErrors:false, isExported: false) ?? 0;
            // The detailed counts are queried only when the export has items. Otherwise they stay
            // zero, NumExtracted by its default.
            if (TotalDocuments > 0)
            {
                NumExtracted = exportItems?.GetCountOfItemsInExport(export.ID, withErrors: false, isExported: false, isExtracted: true) ?? 0;
                NumExported = exportItems?.GetCountOfItemsInExport(export.ID, withErrors: false, isExported: true) ?? 0;
                NumErrors = exportItems?.GetCountOfItemsInExport(export.ID, withErrors: true, isExported: false) ?? 0;
            }
            else
            {
                NumExported = 0;
                NumErrors = 0;
            }
        }

        public EDI.Exports.IExportConfig Config { get; set; }

        public string Profile
        {
            get
            {
                // The getter reloads the record on every read, so it reflects changes saved
                // elsewhere.
                var evtExport = EdaCase.ExportModel.GetExport(Id);
                if (evtExport is null)
                {
                    throw new EdaApiException($"An export with the specified Id does not exist: {Id}");
                }
                return evtExport.GetExportProfileString();
            }
            set
            {
                // The value is validated before the record is loaded, so an invalid string never
                // reaches stored state.
                if (string.IsNullOrWhiteSpace(value) || IXVARO.Eda.Models.ExportConfig.IsValidExportProfileString(value) is false)
                {
                    throw new EdaApiException($"The export profile string is invalid.");
                }

                var evtExport = EdaCase.ExportModel.GetExport(Id);
                if (evtExport is null)
                {
                    throw new EdaApiException($"An export with the specified Id does not exist: {Id}");
                }
                evtExport.LoadExportProfileString(value);

                EdaCase.ExportModel.UpdateConfig(evtExport);

                // After saving, Config is rebuilt from the updated record so it matches the new
                // profile.
                Config = new ExportConfig(EdaCase, evtExport);
            }
        }

        public DateTime Created { get; }

        /// <summary>
        /// Both managers are created on first access and reused afterwards.
        /// </summary>
        public IExportDocumentManager Documents => exportDocMgr ?? (exportDocMgr = new ExportDocumentManager(EdaCase, Id));

        public IExportErrorManager Errors => exportErrorMgr ?? (exportErrorMgr = new ExportErrorManager(EdaCase, Id));
        
        public System.Exception Exception { get; }

        public int Id { get; }

        public DateTime? LastRun { get; }
        
        public int IxvaroSessionId { get; }
        
        public string Name
        {
            get => name;
            set => name = ValidateName(value);
        }
        
        public int NumErrors { get; }
        
        public int NumExported { get; }

        public int NumExtracted { get; }

        public int RunCount { get; }

        public ExportState State { get; }

        public int TotalDocuments { get; }

        public ExportType Type { get; }

        internal static string ValidateName(string exportName)
        {
            if (string.IsNullOrWhiteSpace(exportName))
            {
                throw new EdaApiException($"The export name provided is invalid.");
            }
            // Null, empty or whitespace names throw. Any other name is passed through Left(50)
            // before being stored.
            return exportName.Left(50);
        }
    }
}
