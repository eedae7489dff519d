/*
 * Lists, finds and starts import sets for a case. Lookups read the case's import sessions and wrap
 * them in ImportSet, and StartImport hands the engine builder behind a builder from GetNewBuilder
 * to the case's inventory queue.
 */
using System.Collections.Generic;
using System.Linq;

using EdaIntegrationContract;
using EdaIntegrationContract.Import;

using IXVARO.Eda.Models;

namespace Ixvaro.EdaIntegration.Import
{
    public class ImportSetManager : IImportSetManager
    {
        private readonly IEdaCase EdaCase;

        internal ImportSetManager(IEdaCase edaCase)
        {
            EdaCase = edaCase;
        }

        public IEnumerable<IImportSet> All()
        {
            var sessions = EdaCase.ImportSessionsModel.GetAllImportSessions();
            return sessions.Select(x => new ImportSet(x));
        }

        public IImportSet ById(int importSetId)
        {
            var session = EdaCase.ImportSessionsModel.GetImportSessionById(importSetId);

            return session is null
                ? throw new EdaApiException($@"An import set with the specified Id does not exist - [{importSetId}]")
                : new ImportSet(session);
        }

        public IImportSet ByLabel(string importSetLabel)
        {
            // The label is validated and may be cut to 100 characters before the lookup, but the
            // not-found message quotes the label as given.
            var name = ImportSet.ValidateLabel(importSetLabel);

            var session = EdaCase.ImportSessionsModel.GetImportSessionByLabel(name);

            return session is null
                ? throw new EdaApiException($@"An import set with the specified Label does not exist - [{importSetLabel}]")
                : new ImportSet(session);
        }


        public void StartImport(IImportSetBuilder builder)
        {
            if (builder.IsCommitted)
            {
                throw new EdaApiException("An import set cannot be committed more than once");
            }

            // The builder must be an ImportSetBuilder from GetNewBuilder; for any other
            // implementation the as cast gives null and this line throws NullReferenceException.
            var edaBuilder = (builder as ImportSetBuilder).EdaImportSetBuilder;

            _ = EdaCase.InventoryQueueModel.EnqueueSources(edaBuilder);
        }

        public IImportSetBuilder GetNewBuilder()
        {
            return new ImportSetBuilder(EdaCase);
        }
    }
}
