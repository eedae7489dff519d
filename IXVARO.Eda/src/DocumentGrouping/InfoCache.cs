/*
 * Lazily loads id-to-display-name lookups for each document grouping type from the case's models
 * and keeps them. GetCache maps a group type to the matching property. Each property queries its
 * model on first read, stores the result in its field and returns that same instance on every
 * later read. The document type and conversant lists are built fresh on each call instead. Nothing
 * in the class clears the fields, so a loaded lookup lasts for the life of the instance.
 */
using IXVARO.Eda.Util;
using IXVARO.EdaData;
using IXVARO.EdaData.Import;
using IXVARO.EdaData.Search;
using IXVARO.Eda.Models;
using System;
using System.Collections.Generic;
using VELMELIA.GenUtils.Extensions;

namespace IXVARO.Eda.DocumentGrouping
{
    internal class InfoCache
    {
        /// <summary>
        /// The single data source for every lookup; it is queried only when a lookup is first
        /// needed.
        /// </summary>
        private readonly IEdaCase EdaCase;

        /// <summary>
        /// Each field stays null until its property is first read, then holds the loaded list.
        /// </summary>
        private SortedList<int, string> _CustodianLookup;
        private SortedList<int, string> _ImportSessionLookup;
        private SortedList<int, string> _SourceLookup;
        private SortedList<int, string> _SavedSearchesLookup;
        private SortedList<int, string> _ExportsLookup;
        private SortedList<int, string> _FileTypesLookup;

        public InfoCache(IEdaCase edaCase)
        {
            this.EdaCase = edaCase;
        }

        /// <summary>
        /// Cached lists are returned by reference, so changes a caller makes to them show up in
        /// later calls.
        /// </summary>
        public SortedList<int, string> GetCache(DocumentGroupTypes documentGroupType)
        {
            SortedList<int, string> list = null;
            switch (documentGroupType)
            {
                case DocumentGroupTypes.Custodians:
                    list = this.CustodianLookup;
                    break;
                case DocumentGroupTypes.DocumentTypes:
                    // Fixed keys 0, 1 and 2 pair with the descriptions of eDoc, eMail and
                    // Communication; this list is not cached.
                    list = new SortedList<int, string>
                    {
                        { 0, DocumentTypes.eDoc.GetDescription() },
                        { 1, DocumentTypes.eMail.GetDescription() },
                        { 2, DocumentTypes.Communication.GetDescription() }
                    };
                    break;
                case DocumentGroupTypes.ImportSessions:
                    list = this.ImportSessionLookup;
                    break;
                case DocumentGroupTypes.Sources:
                    list = this.SourceLookup;
                    break;
                case DocumentGroupTypes.SavedSearches:
                    list = this.SavedSearchesLookup;
                    break;
                case DocumentGroupTypes.Exports:
                    list = this.ExportsLookup;
                    break;
                case DocumentGroupTypes.FileTypes:
                    list = this.FileTypesLookup;
                    break;
                case DocumentGroupTypes.Conversants:
                    // Conversants always get a new empty list.
                    list = new SortedList<int, string>();
                    break;
                default:
                    // Any group type not listed above throws instead of returning null.
                    throw new Exception("Unknown DocumentGroupType: " + documentGroupType.ToString());
            }
            return list;
        }

        public SortedList<int, string> CustodianLookup
        {
            get
            {
                if (this._CustodianLookup == null)
                {
                    ICollection<Custodian> custodians = this.EdaCase.CustodianModel.GetAllCustodians();
                    // Keyed by custodian Id with the custodian Name as the display text.
                    this._CustodianLookup = custodians.ToSortedList(x => x.Id, y => y.Name);
                }
                return this._CustodianLookup;
            }
        }

        public SortedList<int, string> ImportSessionLookup
        {
            get
            {
                if (this._ImportSessionLookup == null)
                {
                    ICollection<ImportSession> importSessions = this.EdaCase.ImportSessionsModel.GetAllImportSessions();
                    this._ImportSessionLookup = importSessions.ToSortedList(t => t.Id, t => t.Label);
                }
                return this._ImportSessionLookup;
            }
        }

        public SortedList<int, string> SourceLookup
        {
            get
            {
                // Same lazy pattern, written with ??; the model already returns a SortedList, so
                // its result is stored without conversion.
                return this._SourceLookup ?? (this._SourceLookup = this.EdaCase.SourceModel.GetAllSourceLabels());
            }
        }

        public SortedList<int, string> SavedSearchesLookup
        {
            get
            {
                if (this._SavedSearchesLookup == null)
                {
                    ICollection<SavedSearchName> savedSearches = this.EdaCase.SavedSearchModel.GetSearchNamesForState(SavedSearchState.Visible);
                    // Only searches in the Visible state are loaded; a search whose name is blank
                    // or whitespace is labelled with its search term, so an unnamed search for
                    // "contract" is shown as "contract".
                    this._SavedSearchesLookup = savedSearches.ToSortedList(t => t.Id, t => (String.IsNullOrWhiteSpace(t.Name)) ? t.SearchTerm : t.Name);
                }
                return this._SavedSearchesLookup;
            }
        }

        public SortedList<int, string> ExportsLookup
        {
            get
            {
                if (this._ExportsLookup == null)
                {
                    IDictionary<int, string> exports = this.EdaCase.ExportModel.GetAllExportNamesById();
                    // Re-keys the model's id-to-name dictionary entries into a SortedList.
                    this._ExportsLookup = exports.ToSortedList(x => x.Key, x => x.Value);
                }
                return this._ExportsLookup;
            }
        }

        public SortedList<int, string> FileTypesLookup
        {
            get
            {
                if (this._FileTypesLookup == null)
                {
                    ICollection<int> fileTypeIds = this.EdaCase.InventoryItemModel.GetFileTypesForFilteredFamilies();
                    // Each file type id is its own key, and its label comes from
                    // Dps.GetFileTypeDescription for that id.
                    this._FileTypesLookup = fileTypeIds.ToSortedList(k => k, v => IXVARO.Eda.Util.Dps.GetFileTypeDescription(v));
                }
                return this._FileTypesLookup;
            }
        }
    }
}
