/*
 * Holds the export settings a client sends and turns them into the domain
 * DiscoveryPortal.Ixvaro.IxvaroExportDefinition. The case ID is not part of this request model and
 * is supplied by whoever calls ToApi. The domain type has the same name as this record, so it is
 * written with its full namespace.
 */
using System.Collections.Generic;
using DiscoveryPortal.Ixvaro;

namespace DiscoveryPortal.Api.Ixvaro
{
    /// <summary>
    /// All properties are init-only, so a definition cannot be changed after it is built;
    /// ImagesOutputFormat and TextPriority come from the DiscoveryPortal.Ixvaro namespace.
    /// </summary>
    public sealed record IxvaroExportDefinition
    {
        public string ExportPath { get; init; }
        public ImagesOutputFormat ImagesOutputFormat { get; init; }
        public bool IncludeFullText { get; init; }
        public bool IncludeImages { get; init; }
        public bool IncludeNatives { get; init; }
        public string IncludeRecordsForTaggedDocumentsTag { get; init; }
        public bool IncludeRecordsWithoutAFile { get; init; }
        public string Name { get; init; }
        public string SelectedTagName { get; init; }
        public IReadOnlyCollection<TextPriority> TextPriorities { get; init; }
        
        /// <summary>
        /// Copies each request property one-to-one and adds caseId, the only value not taken from
        /// the request; nothing is validated here, so null or empty strings such as ExportPath or
        /// the tag names are passed along as given.
        /// </summary>
        public DiscoveryPortal.Ixvaro.IxvaroExportDefinition ToApi( IxvaroCaseId caseId )
        {
            return new DiscoveryPortal.Ixvaro.IxvaroExportDefinition()
                   {
                       CaseId = caseId,
                       Name = Name,
                       ExportPath = ExportPath,
                       SelectedTagName = SelectedTagName,
                       IncludeFullText = IncludeFullText,
                       IncludeImages = IncludeImages,
                       IncludeNatives = IncludeNatives,
                       ImagesOutputFormat = ImagesOutputFormat,
                       TextPriorities = TextPriorities,
                       IncludeRecordsWithoutAFile = IncludeRecordsWithoutAFile,
                       IncludeRecordsForTaggedDocumentsTag = IncludeRecordsForTaggedDocumentsTag
                   };
        }
    }
}
