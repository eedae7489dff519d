/*
 * Connection root for DalveVan work. It hands out one case manager bound to its environment and to
 * itself as the IProcessingTypeCaseInitializer. It exposes three settings that read and write the
 * environment's shared properties directly, with no copy kept here. After a case is created it
 * adds a DalveVan export to that case.
 */
using EdaIntegrationContract;
using EdaIntegrationContract.Case;
using EdaIntegrationContract.Exports;
using Ixvaro.EdaIntegration.Case;
using IXVARO.Eda.Models.Management;
using System.Collections.Generic;

namespace Ixvaro.EdaIntegration
{
    internal class DalveVanRoot : IDalveVanIntegration, IExploreIntegration, IProcessingTypeCaseInitializer
    {
        private CaseManager _caseManager;
        private ApiEnvironment _environment;

        internal DalveVanRoot(ApiEnvironment environment)
        {
            _environment = environment;
        }

        /// <summary>
        /// The manager is created on first access and then reused, so every caller of Cases on this
        /// root shares one manager.
        /// </summary>
        public ICaseManager Cases => _caseManager ?? (_caseManager = new CaseManager(_environment, this));

        public void ApplyPostCreationChanges(Case.Case apiCase, CaseCreateOptions options)
        {
            InitializePriviDorExport(apiCase);
        }

        public string DalveVanConnectionString
        {
            get
            {
                return _environment.EdaEnvironment.SharedProperties.DalveVanDatabaseRaw;
            }

            set
            {
                _environment.EdaEnvironment.SharedProperties.DalveVanDatabase = value;
            }
        }

        public string PriviDorCommunicatorInterfaceLibrary
        {
            get
            {
                return _environment.EdaEnvironment.SharedProperties.PriviDorCommunicatorInterfaceLibrary;
            }

            set
            {
                _environment.EdaEnvironment.SharedProperties.PriviDorCommunicatorInterfaceLibrary = value;
            }
        }

        public string DalveVanCallbackFolder
        {
            get
            {
                return _environment.EdaEnvironment.SharedProperties.DalveVanCallbackFolder;
            }

            set
            {
                _environment.EdaEnvironment.SharedProperties.DalveVanCallbackFolder = value;
            }
        }

        /// <summary>
        /// DalveVan needs no preparation, so the options pass through unchanged.
        /// </summary>
        public void PrepareForCaseCreation(CaseCreateOptions caseCreateOptions)
        {
        }

        private static void InitializePriviDorExport(Case.Case newCase)
        {
            // The export takes the case's name and a null third argument, whereas the IXVARO
            // direct export passes a case directory there.
            IExport dalveVan = newCase.Exports.Create(newCase.Name, ExportType.DalveVan, null);

            var orderBys = new List<ExportSetOrderBy>();
            orderBys.Add(ExportSetOrderBy.SortByDocumentAttachmentLevel);
            orderBys.Add(ExportSetOrderBy.SortByDocumentLevelSortOrder);

            // Rows are ordered first by attachment level and then by document-level sort order,
            // and this list replaces any ordering the new export had.
            dalveVan.Config.ExportSetOrderBys = orderBys;
            // Update writes the modified Config back through the case's export collection after
            // Create.
            newCase.Exports.Update(dalveVan);
        }
    }
}
