/*
 * Holds fixed field identifiers, among them artifact id, file name, extension, size, source path
 * and time zone. Each is created once when the class is first used and shared by every later
 * access.
 */
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.Relativity.Source
{
    internal static class RelativityFieldId
    {
        public static FieldId ArtifactId { get; } = new FieldId("PriviDorArtifactId");
        public static FieldId FileExtension { get; } = new FieldId("PriviDorFileExtension");
        public static FieldId FileName { get; } = new FieldId("PriviDorFileName");
        public static FieldId IdentityField { get; } = new FieldId("PriviDorIdentityField");
        public static FieldId IsPasswordProtected { get; } = new FieldId("PriviDorIsPasswordProtected");
        public static FieldId NativeFileSize { get; } = new FieldId("PriviDorNativeFileSize");
        public static FieldId SourcePath { get; } = new FieldId("PriviDorSourcePath");
        public static FieldId TimeZone { get; } = new FieldId("PriviDorTimeZone");
    }
}
