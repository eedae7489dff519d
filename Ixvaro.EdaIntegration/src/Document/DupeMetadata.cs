/*
 * Holds duplicate details for one exported document: the packed dapData string is parsed once by
 * DupeRecord.ParseDupData into the parent name, the parent path and collections of custodian names
 * and paths, all read-only afterward.
 */
using EdaIntegrationContract.Document;
using IXVARO.EdaData.Exports;
using System.Collections.Generic;

namespace Ixvaro.EdaIntegration.Document
{
    public class DupeMetadata : IDupeMetadata
    {
        public DupeMetadata(string dapData, string dupParent)
        {
            var data = DupeRecord.ParseDupData(dapData);
            // The parent export number comes straight from the caller, not from the parsed data,
            // and is the only property that can be reassigned.
            this.DuplicateParentExportNumber = dupParent;
            this.DuplicateParentName = data.DupParentName;
            this.DuplicateParentPath = data.DupParentPath;
            this.DuplicateCustodianNames = data.DupCustodianNamesCollection;
            this.DuplicateCustodianPaths = data.DupCustodianPathsCollection;
        }

        public ICollection<string> DuplicateCustodianNames { get; }
        public ICollection<string> DuplicateCustodianPaths { get; }
        public string DuplicateParentExportNumber { get; set; }
        public string DuplicateParentName { get; }
        public string DuplicateParentPath { get; }
    }
}
