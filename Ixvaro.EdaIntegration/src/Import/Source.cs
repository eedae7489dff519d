/*
 * Converts engine source records into the API's ISource from one of two inputs: an uncommitted
 * source held by an import-set builder, or a source stored in the case. Only the stored form
 * carries real states, an import set Id and statistics, and it may derive a Description from
 * Input; the builder form fills fixed not-started values. Engine state enums are mapped to
 * contract enums by name, and the file or folder type is mapped by an explicit switch.
 */
using VELMELIA.GenUtils.Extensions;

using EdaIntegrationContract;
using EdaIntegrationContract.Import;
using EdaIntegrationContract.Process;

using IXVARO.Eda.Models.ImportSets;
using IXVARO.EdaData.Sources;

using Ixvaro.EdaIntegration.Statistics;

namespace Ixvaro.EdaIntegration.Import
{
    public class Source : ISource
    {
        internal Source(ImportSource source)
        {
            Id = source.Id;
            Name = source.Name;
            CustodianId = source.Custodian.Id;
            Description = source.Description;
            // Builder sources are not imported yet, so every state is the not-yet-started one and both
            // set Ids are -1.
            AnalysisState = AnalysisStates.None;
            InventoryState = InventoryStates.Unconfigured;
            SourceState = SourceStates.Pending;
            ImportSessionId = -1;
            ImportSetId = -1;
            Input = source.Input;
            IsUfdr = source.IsUfdr;
            UfdrPhoneNumbers = source.UfdrPhoneNumbers;

            // Only Files and Folder are mapped; any other engine type leaves Type at the contract
            // enum's default.
            switch (source.SourceType)
            {
                case (IXVARO.EdaData.SourceType.Files):
                    Type = SourceType.Files;
                    break;
                case (IXVARO.EdaData.SourceType.Folder):
                    Type = SourceType.Folder;
                    break;
            }
        }

        internal Source(IXVARO.EdaData.Sources.Source source)
        {
            Id = source.Id;
            Name = source.Label;
            CustodianId = source.InventoryCstdnId;
            Description = source.Description;
            ImportSessionId = source.ImportSessionId;
            // ImportSetId and the obsolete ImportSessionId get the same value.
            ImportSetId = source.ImportSessionId;
            AnalysisState = ByName<AnalysisStates>(source.AnalysisState);
            InventoryState = ByName<InventoryStates>(source.InventoryState);
            SourceState = ByName<SourceStates>(source.SourceState);
            Input = source.Input;
            IsUfdr = source.IsUfdr;
            UfdrPhoneNumbers = source.UfdrPhoneNumbers;

            switch (source.Type)
            {
                case (IXVARO.EdaData.SourceType.Files):
                    Type = EdaIntegrationContract.Import.SourceType.Files;
                    break;
                case (IXVARO.EdaData.SourceType.Folder):
                    Type = EdaIntegrationContract.Import.SourceType.Folder;
                    break;
            }

            // With no stored description, one is built from an Input of the form prefix?file|file:
            // "C:\drop?a.pst|b.pst|c.pst" gives "C:\drop (3 files)". An Input without '?' leaves
            // Description as stored, and "X?" gives "X (1 files)" because splitting empty text
            // still yields one element.
            if (string.IsNullOrWhiteSpace(Description) && !string.IsNullOrWhiteSpace(Input))
            {
                var delim = Input.Split('?');

                if (delim.Length > 1)
                {
                    var files = delim[1].Split('|');

                    Description = $"{delim[0]} ({files.Length:N0} files)";
                }
            }

            // Set only here; sources from the builder constructor leave Statistics null.
            Statistics = new SourceStatistics(source);
        }

        public AnalysisStates AnalysisState { get; }

        public int CustodianId { get; }

        public string Description { get; }

        /// <summary>
        /// Unlike most properties here, Id has an internal setter, so code in this assembly can
        /// change it after construction.
        /// </summary>
        public int Id { get; internal set; }

        // Reporting purposes
        [System.Obsolete]
        public int ImportSessionId { get; }
        public int ImportSetId { get; }

        public string Input { get; }

        public InventoryStates InventoryState { get; }

        public bool IsUfdr { get; }

        public string Name { get; set; }

        public SourceStates SourceState { get; }

        [System.Obsolete("Please use the Statistics method on the Case to find relevant statistical information.")]
        public SourceStatistics Statistics { get; }

        public SourceType Type { get; }
        public string UfdrPhoneNumbers { get; set; }
    
        // The engine's state enums (IXVARO.EdaData) and the contract's differ in values; they are
        // matched by member name, and an engine state the contract lacks gives the default.
        private static T ByName<T>(System.Enum state) where T : struct
            => System.Enum.TryParse(state.ToString(), out T value) ? value : default(T);
    }
}
