/*
 * Collects custodians and sources for one import before it starts, as a thin layer over the
 * engine's import-set builder taken from the case's inventory queue model. The properties and the
 * add, update and listing methods forward to that engine builder and wrap the returned engine
 * objects in Custodian and Source. The removal methods work the other way, rebuilding engine
 * ImportCustodian and ImportSource objects from the API values. Nothing is queued for the case
 * until ImportSetManager.StartImport enqueues the engine builder.
 */
using System.Collections.Generic;
using System.Linq;

using VELMELIA.GenUtils.Extensions;

using EdaIntegrationContract;
using EdaIntegrationContract.Import;

using IXVARO.Eda.Models;
using IXVARO.Eda.Models.ImportSets;

namespace Ixvaro.EdaIntegration.Import
{
    public class ImportSetBuilder : EdaIntegrationContract.Import.IImportSetBuilder
    {

        private readonly IEdaCase EdaCase;


        internal ImportSetBuilder(IEdaCase edaCase)
        {
            EdaCase = edaCase;
            // The engine builder is fetched once here and used for the whole life of this object.
            EdaImportSetBuilder = edaCase.InventoryQueueModel.GetNewBuilder();
        }

        public string ImportSetLabel
        {
            get { return EdaImportSetBuilder.ImportSetLabel; }
            set { EdaImportSetBuilder.ImportSetLabel = value; }
        }

        /// <summary>
        /// StartImport refuses a builder whose flag is set.
        /// </summary>
        public bool IsCommitted { get; internal set; }

        public bool PopulateIXVARO
        {
            get { return EdaImportSetBuilder.PopulateIXVARO; }
            set { EdaImportSetBuilder.PopulateIXVARO = value; }
        }

        /// <summary>
        /// Internal so ImportSetManager.StartImport can reach the engine builder and enqueue it.
        /// </summary>
        internal IXVARO.Eda.Models.ImportSets.IImportSetBuilder EdaImportSetBuilder { get; set; }

        public ICustodian AddCustodian(string custodianName)
        {
            var custodian = EdaImportSetBuilder.CreateCustodian(custodianName);

            return new Custodian(custodian);
        }

        public ICustodian AddCustodian(int custodianId)
        {
            var custodian = EdaImportSetBuilder.AddCustodian(custodianId);

            return new Custodian(custodian);
        }

        public IReadOnlyList<ISource> AddSources(List<string> filesAndFolders, bool createMultipleCustodians, string fileListName = "")
        {
            var sources = EdaImportSetBuilder.AddSources(filesAndFolders, createMultipleCustodians, fileListName);

            return sources.Select(x => new Source(x)).ToList();
        }

        /// <summary>
        /// Assigns every source to one existing custodian by its Id, unlike the overload above,
        /// which takes a flag for creating several custodians.
        /// </summary>
        public IReadOnlyList<ISource> AddSources(List<string> filesAndFolders, ICustodian custodian, string fileListName = "")
        {
            var sources = EdaImportSetBuilder.AddSources(filesAndFolders, custodian.Id, fileListName);

            return sources.Select(x => new Source(x)).ToList();
        }

        public string GetUfdrPhoneNumbersForCustodian(int custodianId)
        {
            return EdaImportSetBuilder.GetUfdrPhoneNumbersForCustodian(custodianId);
        }

        public ICustodian UpdateCustodianName(int custodianId, string newName)
        {
            var edaCustodian = EdaImportSetBuilder.ChangeCustodianName(custodianId, newName);

            return new Custodian(edaCustodian);
        }

        public void UpdateUfdrPhoneNumbers(int sourceId, int custodianId, string phoneNumbers)
        {
            EdaImportSetBuilder.UpdateUfdrPhoneNumbers(sourceId, custodianId, phoneNumbers);
        }

        public void RemoveCustodian(ICustodian custodian)
        {
            // Only Id and Name are filled in; the engine builder receives this minimal copy, not
            // the caller's object.
            var edaCust = new ImportCustodian
            {
                Id = custodian.Id,
                Name = custodian.Name
            };

            EdaImportSetBuilder.RemoveCustodian(edaCust);
        }

        public void RemoveSources(List<ISource> uncommittedSources)
        {
            // Each ISource is turned back into an engine ImportSource. The Key is null for file
            // sources and built only for folders: custodian 7 with a non-UFDR folder whose Input
            // has the directory part D:\in gives "7|D:\in", while a UFDR folder uses the last
            // directory name of that path, a backslash and the source name.
            EdaImportSetBuilder.RemoveSources(uncommittedSources
                .Select(x => new ImportSource()
                {
                    Id = x.Id,
                    Name = x.Name,
                    SourceType = x.Type == SourceType.Folder ? IXVARO.EdaData.SourceType.Folder : IXVARO.EdaData.SourceType.Files,
                    Custodian = new ImportCustodian() { Id = x.CustodianId },
                    Key = x.Type != SourceType.Folder ? null : x.IsUfdr
                            ? $"{x.CustodianId}|{x.Input.GetDirectoryNameSafe().LastDirectoryName()}\\{x.Name}" // splitting directory from file for nickname...
                            : $"{x.CustodianId}|{x.Input.GetDirectoryNameSafe()}"
                }).ToList());
        }

        public IReadOnlyList<ICustodian> Custodians()
        {
            // A fresh list of wrappers is built on each call, so a list already returned does not
            // reflect later builder changes.
            var edaCustodians = EdaImportSetBuilder.Custodians();
            return edaCustodians.Select(x => new Custodian(x)).ToList();
        }

        public IReadOnlyList<ISource> Sources(ICustodian custodian)
        {
            return Sources(custodian.Id);
        }

        public IReadOnlyList<ISource> Sources(int custodianId)
        {
            var edaImportSources = EdaImportSetBuilder.Sources(custodianId);
            return edaImportSources.Select(x => new Source(x)).ToList();
        }

        public IReadOnlyList<ISource> Sources()
        {
            var edaImportSources = EdaImportSetBuilder.Sources();
            return edaImportSources.Select(x => new Source(x)).ToList();
        }
    }
}
