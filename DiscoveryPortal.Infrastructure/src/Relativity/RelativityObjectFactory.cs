/*
 * Converts objects returned by the VELMELIA client libraries, from both the RelativityApi and
 * RelativityOneApi namespaces, into the portal's domain types. Each overload builds a new domain
 * object by copying chosen properties, and no overload calls another. Because they all share the
 * name FromApi, the repository can pass them to Select as method groups, and the compiler picks
 * the overload by the element type of each API result.
 */
using DiscoveryPortal.Domain.Fields;
using DiscoveryPortal.Domain.Relativity;

namespace DiscoveryPortal.Infrastructure.Relativity
{
    internal static class RelativityObjectFactory
    {
        #region Public Methods

        /// <summary>
        /// Fields are sorted into just two kinds: the identifier field becomes FieldType.Identity,
        /// and every other field, whatever its real type in the workspace, becomes FieldType.Text.
        /// </summary>
        public static RelativityField FromApi(VELMELIA.RelativityApi.Fields.Field field) => new RelativityField
        {
            Id = field.FieldArtifactId,
            Name = field.FieldName,
            Type = field.IsIdentifier ? FieldType.Identity : FieldType.Text
        };

        /// <summary>
        /// Same mapping as the RelativityApi overload, so fields from either source produce
        /// identical domain fields.
        /// </summary>
        public static RelativityField FromApi(VELMELIA.RelativityOneApi.Fields.RelOneField field) => new RelativityField
        {
            Id = field.FieldArtifactId,
            Name = field.FieldName,
            Type = field.IsIdentifier ? FieldType.Identity : FieldType.Text
        };

        /// <summary>
        /// A ParentFolderId of zero or less is treated as having no parent and becomes null. For
        /// example, 1003 gives ParentId 1003, and 0 gives null. HasChildren and Documents are not
        /// read from the API object, so every folder built here reports false and 0.
        /// </summary>
        public static RelativityFolder FromApi(VELMELIA.RelativityApi.Folders.Folder folder) => new RelativityFolder
        {
            Name = folder.Name,
            Id = folder.ArtifactId,
            ParentId = folder.ParentFolderId > 0 ? folder.ParentFolderId : (RelativityFolderId?)null,
            HasChildren = false,
            Documents = 0
        };

        /// <summary>
        /// Same rules as the RelativityApi folder overload: a non-positive parent id becomes null,
        /// and the child and document information is fixed at false and 0.
        /// </summary>
        public static RelativityFolder FromApi(VELMELIA.RelativityOneApi.Folders.RelOneFolder folder) => new RelativityFolder
        {
            Name = folder.Name,
            Id = folder.ArtifactId,
            ParentId = folder.ParentFolderId > 0 ? folder.ParentFolderId : (RelativityFolderId?)null,
            HasChildren = false,
            Documents = 0
        };

        /// <summary>
        /// Copies the source-to-workspace field pairing unchanged.
        /// </summary>
        internal static RelativityFieldMapEntry FromApi(VELMELIA.RelativityApi.Import.FieldMapEntry fieldMapEntry)
        {
            return new RelativityFieldMapEntry
            {
                SourceField = fieldMapEntry.SourceField,
                WorkspaceField = fieldMapEntry.WorkspaceField
            };
        }

        /// <summary>
        /// The source property here is ArtifactID, while the RelativityOne overload below reads
        /// ArtifactId.
        /// </summary>
        internal static RelativityWorkspace FromApi(VELMELIA.RelativityApi.Common.Workspace workspace)
        {
            return new RelativityWorkspace
            {
                Id = workspace.ArtifactID,
                Name = workspace.Name
            };
        }

        internal static RelativityWorkspace FromApi(VELMELIA.RelativityOneApi.Import.WorkspaceInfo workspace)
        {
            return new RelativityWorkspace
            {
                Id = workspace.ArtifactId,
                Name = workspace.Name
            };
        }

        /// <summary>
        /// Copies each document property one to one, with no defaults or conversions.
        /// </summary>
        internal static RelativityDocument FromApi(VELMELIA.RelativityApi.Common.Document document)
        {
            return new RelativityDocument
            {
                ArtifactId = document.ArtifactId,
                FileExtension = document.FileExtension,
                FileName = document.FileName,
                IdentityField = document.IdentityField,
                IsPasswordProtected = document.IsPasswordProtected,
                NativeFileSize = document.NativeFileSize,
                SourcePath = document.SourcePath,
                TimeZone = document.TimeZone
            };
        }

        /// <summary>
        /// DocumentCount is renamed to TotalDocumentsCount, and WorkSpaceName to WorkspaceName.
        /// </summary>
        internal static RelativityQueryInformation FromApi(VELMELIA.RelativityApi.Common.RelativityQueryInfo queryInfo)
        {
            return new RelativityQueryInformation
            {
                TotalDocumentsCount = queryInfo.DocumentCount,
                WorkspaceName = queryInfo.WorkSpaceName
            };
        }

        /// <summary>
        /// Copies the workspace id, search id and name that identify a saved search.
        /// </summary>
        internal static RelativitySearchArtifact FromApi(VELMELIA.RelativityApi.Common.SearchArtifact searchArtifacts)
        {
            return new RelativitySearchArtifact
            {
                WorkspaceId = searchArtifacts.WorkspaceId,
                SearchId = searchArtifacts.SearchId,
                Name = searchArtifacts.Name
            };
        }

        #endregion Public Methods
    }
}
