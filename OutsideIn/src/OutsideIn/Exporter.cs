/*
 * An export job that builds on Document and adds operations to run, identify, create child
 * exporters and read status. ExportStatusFlags reports conditions found during an export as bits
 * that combine, and IExportStatus bundles those bits with the page and subdocument counts. The
 * timeout setters return OptionsCache, so callers can chain further option calls.
 */
using System;
using System.IO;
using System.Collections.Generic;
using OutsideIn.Options;
using OutsideIn.Annotations;
using System.Threading.Tasks;

namespace OutsideIn
{
    /// <summary>
    /// The bits combine, and 0 means no information; for example MissingFont | AliasedFont = 0x300.
    /// </summary>
    [Flags]
    public enum ExportStatusFlags
    {
        NoInformationAvailable = 0,
        MissingMap = 0x1,
        VerticalText = 0x2,
        TextEffects = 0x4,
        UnsupportedCompression = 0x8,
        UnsupportedColorSpace = 0x10,
        Forms = 0x20,
        RightToLeftTables = 0x40,
        Equations = 0x80,
        AliasedFont = 0x100,
        MissingFont = 0x200,
        SubDocFailed = 0x400,
        TypeThreeFont = 0x800,
        UnsupportedShading = 0x1000,
        InvalidHTML = 0x2000,
        VectorObjectLimit = 0x4000,
        InvalidAnnotationNotApplied = 0x8000
    };

    public interface IExportStatus
    {
        int PageCount { get; }

        ExportStatusFlags StatusFlags { get; }

        int SubDocsFailed { get; }

        int SubDocsPassed { get; }
    }

    public interface Exporter : Document, OptionsCache, IAnnotatable, IDisposable
    {
        void Export();

        void Export(bool bLeaveSourceOpen);

        FileFormat Identify(FileInfo fileInfo);

        /// <summary>
        /// Marked obsolete; the attribute names the FileIdentificationTestChoices overload as its
        /// replacement.
        /// </summary>
        [Obsolete("Please use Identify(FileInfo fileInfo, FileIdentificationTestChoices IdentificationTests)")]
        FileFormat Identify(FileInfo fileInfo, bool PerformExtendedTest);

        FileFormat Identify(FileInfo fileInfo, FileIdentificationTestChoices IdentificationTests);

        /// <summary>
        /// A child exporter targets one of three things: an archive node by record number or by
        /// flags and params, a subdocument by id and id kind, or a sub-object by type and four data
        /// values.
        /// </summary>
        Exporter NewArchiveNodeExporter(int dwRecordNum);

        Exporter NewArchiveNodeExporter(uint flags, uint params1, uint params2);

        Exporter NewSubDocumentExporter(int SubdocId, SubDocumentIdentifierTypeValue idType);

        Exporter NewSubObjectExporter(SubObjectTypeValue objType, uint data1, uint data2, uint data3, uint data4);

        ExportStatus GetExportStatus();

        /// <summary>
        /// When ExpandedMetrics is left out, it defaults to false.
        /// </summary>
        Dictionary<string, Object> GetExportMetrics(bool ExpandedMetrics = false);

        void AddKeyValuePairs(Dictionary<string, string> stringkvPairs);

        OptionsCache SetExportTimeout(int millisecondsTimeout);

        int GetExportTimeout();

        OptionsCache SetIdentifyTimeout(int millisecondsTimeout);

        int GetIdentifyTimeout();

        OptionsCache SetPulseTimeout(int millisecondsPulseTimeout);

        int GetPulseTimeout();

        int GetPageCount(FileFormat Format);

        void SetPageInformationRequired(PageInformationValues InfoRequirements);

        /// <summary>
        /// The testing age limit can be reached both as a property and through the Set and Get
        /// methods.
        /// </summary>
        int TestingMaxOILinkAge { get; set; }

        OptionsCache SetTestingMaxOILinkAge(int maxOILinkAge);

        int GetTestingMaxOILinkAge();

        Task ExportAsync();
    }
}
