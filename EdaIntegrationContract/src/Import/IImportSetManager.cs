/*
 * Describes the operations a component offers over import sets: listing them all, finding one by
 * integer id or by string label, and starting an import from a builder object.
 */
using System.Collections.Generic;

namespace EdaIntegrationContract.Import
{
    public interface IImportSetManager
    {
        IEnumerable<IImportSet> All();
        IImportSet ById(int importSetId);
        IImportSet ByLabel(string importSetLabel);
        /// <summary>
        /// Returns the IImportSetBuilder type that StartImport takes as its only argument.
        /// </summary>
        IImportSetBuilder GetNewBuilder();

        void StartImport(IImportSetBuilder builder);
    }
}
