/*
 * Exposes an export error through IExportError. It is built either from a UnifiedException or from
 * a stored EDA export error plus a file name, and ToModel converts it back to the EDA error model.
 */
using EdaIntegrationContract.Exports;
using Ixvaro.EdaIntegration.Exceptions;
using System;

namespace Ixvaro.EdaIntegration.Exports
{
    public class ExportError : IExportError
    {
        internal ExportError(UnifiedException unifiedException)
        {
            Id = unifiedException.Id;
            // Reading Value throws InvalidOperationException when DocumentId has no value, so this
            // constructor requires a document ID.
            DocumentId = unifiedException.DocumentId.Value;
            Message = unifiedException.Message;
            ExportId = unifiedException.ExportId;
            Created = unifiedException.Created;
            Detail = unifiedException.Detail;
            FileReference = unifiedException.FileReference;
        }

        internal ExportError(IXVARO.EdaData.Exports.ExportError error, string fileName)
        {
            Id = error.Id;
            // The EDA InventoryId becomes DocumentId, and ToModel maps it back the same way.
            DocumentId = error.InventoryId;
            Message = error.Message;
            ExportId = error.ExportId;
            Created = error.Created;
            Detail = error.Detail;
            FileReference = fileName;
        }

        public DateTime Created { get; }

        public string Detail { get; }

        public int DocumentId { get; private set; }

        public int ExportId { get; private set; }

        public string FileReference { get; }

        public int Id { get; private set; }

        public string Message { get; private set; }

        internal IXVARO.EdaData.Exports.ExportError ToModel()
            => new IXVARO.EdaData.Exports.ExportError()
            {
                Id = Id,
                InventoryId = DocumentId,
                ExportId = ExportId,
                Created = Created,
                Detail = Detail
            };
    }
}
