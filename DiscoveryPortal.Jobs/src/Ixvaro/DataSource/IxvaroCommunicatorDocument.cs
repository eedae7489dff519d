/*
 * Wraps a communicator document keyed by an export identifier and gives typed access to the seven
 * IXVARO fields that every transfer reads. RequiredIxvaroFieldIds lists those IXVARO ids, and
 * RequiredFields holds the same ids converted to communicator field ids. Each property reads its
 * value back from the base document by converting the matching IXVARO id the same way, so values
 * must have been stored under those converted ids.
 */
using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Jobs.IxvaroToRelativity;
using DiscoveryPortal.LoadFile;
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.Ixvaro.DataSource
{
    /// <summary>
    /// Transfer document keyed by the export identity, exposing the fields every IXVARO transfer
    /// needs.
    /// </summary>
    internal sealed record IxvaroCommunicatorDocument : Document<IxvaroExportDocumentIdentifier>
    {
        /// <summary>
        /// Fields that must always be read from IXVARO for file, image, folder and text transfer,
        /// whatever else is selected.
        /// </summary>
        public static IEnumerable<DiscoveryPortal.Ixvaro.Fields.IxvaroFieldId> RequiredIxvaroFieldIds =
            new[]
            {
                DiscoveryPortal.Ixvaro.Fields.IxvaroFieldIds.FileName,
                DiscoveryPortal.Ixvaro.Fields.IxvaroFieldIds.FileSize,
                DiscoveryPortal.Ixvaro.Fields.IxvaroFieldIds.ImageFilePaths,
                DiscoveryPortal.Ixvaro.Fields.IxvaroFieldIds.ImageFileSizes,
                DiscoveryPortal.Ixvaro.Fields.IxvaroFieldIds.LogicalDirectory,
                DiscoveryPortal.Ixvaro.Fields.IxvaroFieldIds.NativeFilePath,
                DiscoveryPortal.Ixvaro.Fields.IxvaroFieldIds.Text,
            };

        /// <summary>
        /// Built once, when the type is initialised, by copying into a new list, so reassigning the
        /// public RequiredIxvaroFieldIds later does not change it. It must stay declared after that
        /// field, because static initialisers run in text order and the Select would otherwise run
        /// on null.
        /// </summary>
        public static IEnumerable<FieldId> RequiredFields = new List<FieldId>(
            RequiredIxvaroFieldIds.Select(f => f.ToFieldId()));

        public IxvaroCommunicatorDocument(
            IxvaroExportDocumentIdentifier identifier,
            IEnumerable<FieldDefinition> fieldDefinitions)
            : base(identifier, fieldDefinitions)
        {
        }

        /// <summary>
        /// The field id is converted again on every access. The string fields pass ";" to
        /// GetValueAsString, while the numeric, path-list and extracted-text fields use GetValue
        /// with the property's own type.
        /// </summary>
        public string Filename => GetValueAsString(DiscoveryPortal.Ixvaro.Fields.IxvaroFieldIds.FileName.ToFieldId(), ";");
        public long Filesize => GetValue<long>(DiscoveryPortal.Ixvaro.Fields.IxvaroFieldIds.FileSize.ToFieldId());
        public IEnumerable<string> ImageFilePaths => GetValue<IEnumerable<string>>(DiscoveryPortal.Ixvaro.Fields.IxvaroFieldIds.ImageFilePaths.ToFieldId());
        public IEnumerable<long> ImageFileSizes => GetValue<IEnumerable<long>>(DiscoveryPortal.Ixvaro.Fields.IxvaroFieldIds.ImageFileSizes.ToFieldId());
        public string LogicalDirectory => GetValueAsString(DiscoveryPortal.Ixvaro.Fields.IxvaroFieldIds.LogicalDirectory.ToFieldId(), ";");
        public string NativeFilePath => GetValueAsString(DiscoveryPortal.Ixvaro.Fields.IxvaroFieldIds.NativeFilePath.ToFieldId(), ";");
        public VELMELIA.Communicator.Fields.ExtractedText Text => GetValue<VELMELIA.Communicator.Fields.ExtractedText>(DiscoveryPortal.Ixvaro.Fields.IxvaroFieldIds.Text.ToFieldId());
    }
}
