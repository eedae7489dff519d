/*
 * Builds communicator documents from IXVARO export documents using a fixed set of field readers.
 * The constructor takes the schema from the readers in their given order. CreateDocument gives
 * each new document that schema and an identifier read by the identity reader, then stores every
 * reader's value under its field id.
 */
using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Jobs.Ixvaro.DataSource.FieldReaders;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Fields;
using DiscoveryPortal.Ixvaro.Document;
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.Ixvaro.DataSource
{
    internal sealed class IxvaroCommunicatorDocumentFactory
    {
        private readonly IReadOnlyCollection<FieldReader> fields;
        private readonly IxvaroFieldId identityFieldId;
        private readonly IxvaroCase ixvaroCase;
        private readonly List<FieldDefinition> schema;

        public IxvaroCommunicatorDocumentFactory(IxvaroCase ixvaroCase, IxvaroFieldId identityFieldId, IReadOnlyCollection<FieldReader> fields)
        {
            this.ixvaroCase = ixvaroCase;
            this.identityFieldId = identityFieldId;
            this.fields = fields;
            this.schema = fields.Select(f => f.FieldDefinition).ToList();
        }

        public IxvaroCommunicatorDocument CreateDocument(IxvaroExportDocument document)
        {
            var communicatorDocument = new IxvaroCommunicatorDocument(
                GetIdentityFieldValue(document),
                this.schema);
            foreach (var field in fields)
            {
                communicatorDocument.SetValue(field.FieldId, field.Read(document, ixvaroCase));
            }
            return communicatorDocument;
        }

        public IxvaroExportDocumentIdentifier GetIdentityFieldValue(IxvaroExportDocument document)
        {
            // First throws InvalidOperationException when no reader's id equals the identity field
            // id, with both ids compared as strings. Because CreateDocument's loop runs every
            // reader, the identity reader runs twice for each document.
            return new IxvaroExportDocumentIdentifier(fields.First(f => (string)f.FieldId == (string)identityFieldId).Read(document, ixvaroCase).ToString());
        }
    }
}
