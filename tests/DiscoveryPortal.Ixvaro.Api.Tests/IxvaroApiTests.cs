using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DiscoveryPortal.Ixvaro;
using IXVARO.IxvaroInterop.Fields;
using Microsoft.Data.SqlClient;
using Xunit;
using InteropFieldType = IXVARO.IxvaroInterop.FieldType;
using PortalFieldType = DiscoveryPortal.Domain.Fields.FieldType;

namespace DiscoveryPortal.Ixvaro.Api.Tests
{
    public class IxvaroApiTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, and Dispose
        /// deletes it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "ixvaro-api-" + Guid.NewGuid().ToString("N"));
        private readonly MemoryExportRepository repository = new MemoryExportRepository();
        private readonly IxvaroApi api;

        public IxvaroApiTests()
        {
            Directory.CreateDirectory(root);
            api = new IxvaroApi(repository, new IxvaroImporter());
        }

        public void Dispose() => Directory.Delete(root, true);

        [Fact]
        public void Case_browsing_reports_missing_and_unopenable_cases_without_throwing()
        {
            var missing = Path.Combine(root, "missing");
            // A missing folder gives CaseFileNotFound with no exception kept.
            var status = api.GetCaseStatus(missing);
            Assert.Equal(IxvaroDatabaseStatus.CaseFileNotFound, status.DatabaseStatus);
            Assert.Null(status.Exception);
            Assert.Null(api.GetIxvaroCase(missing));

            // A case whose project.ini is there but which cannot be opened (no case server here).
            var caseDirectory = Path.Combine(root, "Case1");
            Directory.CreateDirectory(caseDirectory);
            File.WriteAllText(Path.Combine(caseDirectory, "project.ini"), "[Database]\r\nEngineType=4\r\nServer=127.0.0.1,1\r\nName=Case1\r\n");
            status = api.GetCaseStatus(caseDirectory);
            // The failure becomes the UnknownException status with the exception kept. The
            // browsing calls below return null or empty instead of throwing.
            Assert.Equal(IxvaroDatabaseStatus.UnknownException, status.DatabaseStatus);
            Assert.NotNull(status.Exception);
            Assert.Null(api.GetIxvaroCase(caseDirectory));
            // A root folder object is still returned, but its Name is null.
            Assert.Null(api.GetVirtualRootFolder(caseDirectory).Name);
            Assert.Empty(api.GetVirtualFolderChildren(caseDirectory, Guid.NewGuid()));

            Assert.Empty(api.GetFields(string.Empty));
            Assert.Equal("7.14", api.GetSupportedVersions().Select(v => $"{v.Major}.{v.Minor}").Single());
            var ini = Path.Combine(caseDirectory, "project.ini");
            // AppendIniFile adds project.ini to a folder path and leaves a path that already ends
            // in it unchanged.
            Assert.Equal(ini, api.AppendIniFile(caseDirectory));
            Assert.Equal(ini, api.AppendIniFile(ini));
        }

        [Fact]
        public void Connection_test_builds_the_connection_string_and_reports_failure_as_invalid()
        {
            var sqlLogin = new SqlConnectionStringBuilder(IxvaroAdapter.GetDatabaseConnectionString("127.0.0.1", "Cases", false, "sa", "secret"));
            Assert.Equal("127.0.0.1", sqlLogin.DataSource);
            Assert.Equal("Cases", sqlLogin.InitialCatalog);
            // The connection timeout is set to 10 seconds.
            Assert.Equal(("sa", "secret", false, 10), (sqlLogin.UserID, sqlLogin.Password, sqlLogin.IntegratedSecurity, sqlLogin.ConnectTimeout));
            var windows = new SqlConnectionStringBuilder(IxvaroAdapter.GetDatabaseConnectionString("127.0.0.1", "Cases", true, "sa", "secret"));
            Assert.True(windows.IntegratedSecurity);
            // With integrated security the given login is dropped.
            Assert.Equal(string.Empty, windows.UserID);

            // Nothing listens on port 1 of this machine: the test reports the failure, it does not throw.
            var result = api.Test(new IxvaroConfiguration(new IxvaroDatabaseConfiguration("127.0.0.1,1", "Cases", false, "sa", "secret")));
            Assert.False(result.IsValidConfiguration);
            Assert.IsType<IxvaroException>(result.Exception);
        }

        [Fact]
        public void Export_bookkeeping_goes_through_the_export_store()
        {
            var caseId = new IxvaroCaseId(Guid.NewGuid());
            repository.StoreExport(caseId, new IxvaroExport
            {
                ExportId = "Hot",
                DocumentIds = { 1, 2, 3 },
                ImageFileCount = 4,
                NativeFileCount = 2,
                TextFileCount = 1,
            });

            // Id 2 is given twice but completed once, and id 3 is not marked.
            api.MarkAsExported(caseId, "Hot", new IxvaroDocumentId[] { 1, 2, 2 });
            var export = api.GetExport(caseId, "Hot");
            Assert.Equal(new IxvaroDocumentId[] { 1, 2 }, export.CompletedDocumentIds);
            // GetBatch takes up to 5 ids not in the given set: {1, 2, 3} minus {1, 2} gives {3}.
            Assert.Equal(new IxvaroDocumentId[] { 3 }, export.GetBatch(5, export.CompletedDocumentIds));

            // With ids, only those are reset. Without ids (392), every completed id is cleared.
            api.ResetExportedDocuments(caseId, export, new IxvaroDocumentId[] { 1 });
            Assert.Equal(new IxvaroDocumentId[] { 2 }, api.GetExport(caseId, "Hot").CompletedDocumentIds);
            api.ResetExportedDocuments(caseId, export);
            Assert.Empty(api.GetExport(caseId, "Hot").CompletedDocumentIds);
        }

        [Fact]
        public void Export_ids_and_case_ids_follow_their_naming_rules()
        {
            // Null, blank and "EXPORT all documents" all map to TaglessExportName. Any other name
            // is kept as given, spaces included.
            Assert.Equal(IxvaroApi.TaglessExportName, (string)IxvaroApi.GetExportId(null));
            Assert.Equal(IxvaroApi.TaglessExportName, (string)IxvaroApi.GetExportId("  "));
            Assert.Equal(IxvaroApi.TaglessExportName, (string)IxvaroApi.GetExportId("EXPORT all documents"));
            Assert.Equal("Hot Docs", (string)IxvaroApi.GetExportId("Hot Docs"));

            var caseDirectory = Path.Combine(root, "Case1");
            // The case id is the same for the folder, the folder with a trailing separator, and
            // its project.ini. The folder need not exist, since Case1 is not created in this test.
            var id = IxvaroAdapter.GetCaseId(Path.Combine(caseDirectory, "project.ini"));
            Assert.Equal(id, IxvaroAdapter.GetCaseId(caseDirectory));
            Assert.Equal(id, IxvaroAdapter.GetCaseId(caseDirectory + Path.DirectorySeparatorChar));
            Assert.NotEqual(id, IxvaroAdapter.GetCaseId(Path.Combine(root, "Case2")));
        }

        [Fact]
        public void Case_field_types_map_to_the_portal_types_of_the_same_name()
        {
            // A private method found by its name as a string. Renaming it breaks this test only at
            // run time.
            var map = typeof(IxvaroAdapter).GetMethod("MapToPortalFieldType", BindingFlags.NonPublic | BindingFlags.Static);
            // Every interop member must map to the portal member of the same name, so a member
            // added to the interop enum alone fails here.
            foreach (InteropFieldType type in Enum.GetValues(typeof(InteropFieldType)))
            {
                Assert.Equal(type.ToString(), map.Invoke(null, new object[] { type }).ToString());
            }
            // 99 is outside the enum. Invoke wraps what the method throws in
            // TargetInvocationException.
            var error = Assert.Throws<TargetInvocationException>(() => map.Invoke(null, new object[] { (InteropFieldType)99 }));
            Assert.IsType<ArgumentOutOfRangeException>(error.InnerException);

            // Extended (user-defined) fields carry the "Extended." id prefix.
            var extended = (DiscoveryPortal.Ixvaro.Fields.IxvaroField)typeof(IxvaroAdapter)
                .GetMethod("GetExtendedIxvaroField", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new FieldDefinition("Reviewer", InteropFieldType.Text, 0, isExtended: true) });
            // Only the Id gets the prefix. Name stays "Reviewer".
            Assert.Equal(("Extended.Reviewer", "Reviewer", PortalFieldType.Text, true), ((string)extended.Id, extended.Name, extended.Type, extended.IsExtended));
        }

        [Fact]
        public void Document_file_names_drop_the_container_part()
        {
            // A null document gives an empty string, while a document with a null file name gives
            // null.
            Assert.Equal(string.Empty, IxvaroDocumentExtensions.GetFileName(null));
            Assert.Null(CaseDocuments.Create(1, "A1", null).GetFileName());
            Assert.Equal("plain.docx", CaseDocuments.Create(1, "A1", "plain.docx").GetFileName());
            // Only the part after the last backslash is kept: "a\b.pst?c\d.msg" gives "d.msg".
            // With no backslash after "?", the part after "?" is kept: "a\b?c.msg" gives "c.msg".
            Assert.Equal("d.msg", CaseDocuments.Create(1, "A1", "a\\b.pst?c\\d.msg").GetFileName());
            Assert.Equal("c.msg", CaseDocuments.Create(1, "A1", "a\\b?c.msg").GetFileName());
        }
    }
}
