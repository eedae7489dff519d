/*
 * Enums for grouping and filtering documents (group kinds, document types, query conditions) and
 * the iDocumentGroup shape: a descriptor, counts, size and child groups that form a tree.
 */
using System.Collections.Generic;
using System.ComponentModel;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.DocumentGrouping
{
    public enum DocumentGroupTypes
    {
        [Description("Custodians")]
        Custodians,

        [Description("Sources")]
        Sources,

        [Description("Import Sessions")]
        ImportSessions,

        [Description("Saved Searches")]
        SavedSearches,

        [Description("Exports")]
        Exports,

        [Description("File Types")]
        FileTypes,

        [Description("Document Types")]
        DocumentTypes,

        [Description("Conversants")]
        Conversants,
    }

    public enum DocumentTypes
    {
        [Description("EDoc")]
        eDoc,

        [Description("EMail")]
        eMail,

        [Description("Communication")]
        Communication
    }

    /// <summary>
    /// Values do not line up with DocumentGroupTypes, since the order differs: Sources is 1 there
    /// but Source is 3 here, so map between the two by name, not by number.
    /// </summary>
    public enum QueryConditions
    {
        Custodian,
        DocumentType,
        ImportSession,
        Source,
        SavedSearch,
        Export,
        FileType,
        Conversants
    }

    public interface iDocumentGroup
    {
        DocumentGroupDescriptor DocumentGroupDescriptor { get; }
        int Count { get; }
        int FamilyCount { get; }
        double Size { get; }
        /// <summary>
        /// Children holds the concrete DocumentGroup type, so each group can nest further groups
        /// below it.
        /// </summary>
        List<DocumentGroup> Children { get; }
    }
}
