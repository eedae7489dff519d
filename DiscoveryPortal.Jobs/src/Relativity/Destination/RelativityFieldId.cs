/*
 * Builds FieldId values for Relativity fields: an extension method turns a domain field enum into
 * a numeric FieldId, and static properties hold name-based FieldIds created once, on first use of
 * the class.
 */
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.Relativity.Destination
{
    internal static class RelativityFieldId
    {
        public static FieldId ToFieldId(this Domain.Relativity.RelativityFieldId relativityField)
        {
            // Casting to int makes the FieldId carry the enum member's numeric value rather than a
            // name.
            return new((int)relativityField);
        }

        public static FieldId ExtractedText { get; } = new("Extracted Text");

        public static FieldId FileName { get; } = new("PriviDorFileName");

        public static FieldId FileSize { get; } = new("PriviDorFileSize");

        public static FieldId FolderPath { get; } = new("PriviDorExploreNativeFileFolder");

        public static FieldId ImageFilePaths { get; } = new("PriviDorIxvaroImageFilePaths");

        public static FieldId ImageFileSizes { get; } = new("PriviDorIxvaroImageFileSizes");

        public static FieldId NativeFilePath { get; } = new("PriviDorExploreNativeFilePath");
    }
}
