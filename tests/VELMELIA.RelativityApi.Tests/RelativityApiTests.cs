using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using RelativityPlatform;
using VELMELIA.RelativityApi.Authorizaion;
using VELMELIA.RelativityApi.Common;
using VELMELIA.RelativityApi.Common.Enums;
using VELMELIA.RelativityApi.Export;
using VELMELIA.RelativityApi.Folders;
using VELMELIA.RelativityApi.Import;
using VELMELIA.RelativityApi.Objects;
using VELMELIA.RelativityApi.Utilities;
using Xunit;

/// <summary>
/// xUnit builds a new instance per test and disposes it afterwards, so each test gets its own
/// server and folder.
/// </summary>
public sealed class RelativityApiTests : IDisposable
{
	private readonly PlatformServer _server;
	private readonly string _dir = Path.Combine(Path.GetTempPath(), "relapi-" + Guid.NewGuid().ToString("N"));

	public RelativityApiTests()
	{
		Directory.CreateDirectory(_dir);
		// User anna/pw, workspace 1001 with root folder 1002, field 1003 as identifier and search
		// 1005; the tests use these ids.
		var data = new PlatformData();
		data.Users.Add(new PlatformUser { Name = "anna", Password = "pw", ArtifactID = 9 });
		var workspace = new PlatformWorkspace { ArtifactID = 1001, Name = "Matter A", RootFolderID = 1002 };
		workspace.Fields.Add(new PlatformField { ArtifactID = 1003, Name = "Control Number", Category = 2 });
		workspace.Fields.Add(new PlatformField { ArtifactID = 1004, Name = "Custodian" });
		workspace.Searches.Add(new PlatformSearch { ArtifactID = 1005, Name = "All mail" });
		data.Workspaces.Add(workspace);
		_server = new PlatformServer(data);
		_server.Start();
	}

	/// <summary>
	/// Every endpoint points at the same local server; only the path differs.
	/// </summary>
	private RelAuthInfo Auth(string password = "pw") => new RelAuthInfo
	{
		KeplerUri = _server.BaseAddress + "relativity.rest/api",
		WebApiUri = _server.BaseAddress + "relativitywebapi",
		RestApiUri = _server.BaseAddress + "relativity.rest/api",
		Username = "anna",
		Password = password
	};

	public void Dispose()
	{
		_server.Dispose();
		Directory.Delete(_dir, true);
	}

	[Fact]
	public void CheckAuthInfo_AcceptsTheKnownUserOnly()
	{
		Assert.True(new AuthApi(Auth()).CheckAuthInfo(out _));
		Assert.False(new AuthApi(Auth("wrong")).CheckAuthInfo(out _));
	}

	[Fact]
	public void ImportJob_LoadsRecordsReportsErrorsAndTheDocumentsExport()
	{
		var native = Path.Combine(_dir, "a.txt");
		File.WriteAllText(native, "hello");
		var table = new DataTable();
		table.Columns.Add("Control Number");
		table.Columns.Add("Custodian");
		table.Columns.Add("Native");
		// The repeated DOC1 in row 2 fails with "already exists" and the missing native in row 3
		// fails, giving error rows 2 and 3.
		table.Rows.Add("DOC1", "Bo", native);
		table.Rows.Add("DOC1", "Bo", native);
		table.Rows.Add("DOC2", "Cy", Path.Combine(_dir, "missing.txt"));

		var api = new ImportApi(Auth());
		Assert.Equal("Matter A", api.Workspaces().Single().Name);
		Assert.True(api.WorkspaceFields(1001).Single(f => f.FieldName == "Control Number").IsIdentifier);
		Assert.Equal("Document", api.WorkspaceArtifactTypes(1001).Single().Name);

		var job = api.CreateImportJob();
		job.ConfigureJob(new ImportJobSettings
		{
			WorkspaceArtifactId = 1001,
			DestinationFolderArtifactId = 1002,
			DestinationFolderArtifactID = 1002,
			IdentityFieldId = 1003,
			SelectedIdentifierFieldName = "Control Number",
			NativeFilePathSourceFieldName = "Native",
			NativeFileCopyMode = NativeFileCopyModeEnum.CopyFiles,
			OverwriteMode = OverwriteModeEnum.Append
		});
		JobCompleteReport report = null;
		var progress = new List<JobStatus>();
		job.OnComplete += (s, r) => report = r;
		job.OnProcessProgress += (s, p) => progress.Add(p);
		job.Execute(table);

		// The events have been raised by the time Execute returns.
		Assert.NotNull(report);
		Assert.Equal(3, report.TotalRows);
		Assert.Equal(new long[] { 2, 3 }, report.ErrorRows.Select(e => e.RowNumber));
		Assert.Contains("already exists", report.ErrorRows[0].Message);
		Assert.Equal(3, progress.Last().TotalRecordsProcessed);
		Assert.Contains(report.FieldMap, m => m.SourceField == "Custodian");

		// The stand-in's saved search now holds the imported document: export reads and downloads it.
		var imported = _server.Data.Workspaces[0].Documents.Single();
		_server.Data.Workspaces[0].Searches[0].DocumentIDs.Add(imported.ArtifactID);
		var export = new ExportApi(Auth());
		// The id part gives workspace 1001 and search 1005.
		var url = "http://host/Relativity/List.aspx?id=1001-1005";
		Assert.Equal("All mail", export.GetSearchArtifacts(url).Name);
		Assert.Equal(1, export.GetQueryInfo(url).DocumentCount);
		var document = export.ReadDocuments(1001, 1005, 10, 1, CancellationToken.None).Single();
		Assert.Equal("DOC1", document.IdentityField);
		// CopyFiles copied the native, so the exported source file holds the original text.
		Assert.Equal("hello", File.ReadAllText(document.SourcePath));
		Assert.True(export.IsValidUrl(url).Result);
	}

	[Fact]
	public void ImportJob_PutsDocumentsInTheFolderGivenByTheRequiredFolderIdAlone()
	{
		var table = new DataTable();
		table.Columns.Add("Control Number");
		table.Rows.Add("DOC9");
		int inbox;
		using (var folders = new FolderManagerApi(Auth()))
			inbox = folders.CreateFolder(1001, 1002, "Inbox");
		var job = new ImportApi(Auth()).CreateImportJob();
		job.ConfigureJob(new ImportJobSettings
		{
			WorkspaceArtifactId = 1001, DestinationFolderArtifactId = inbox, IdentityFieldId = 1003,
			SelectedIdentifierFieldName = "Control Number", NativeFilePathSourceFieldName = "",
			NativeFileCopyMode = NativeFileCopyModeEnum.DoNotImportNativeFiles, OverwriteMode = OverwriteModeEnum.Append
		});
		job.Execute(table);

		Assert.Equal(inbox, _server.Data.Workspaces[0].Documents.Single().FolderID);
	}

	[Fact]
	public void ImageJob_AttachesPagesAndReportsMissingFiles()
	{
		var page = Path.Combine(_dir, "p1.tif");
		File.WriteAllBytes(page, new byte[] { 1, 2, 3 });
		var table = new DataTable();
		table.Columns.Add("Control Number");
		table.Columns.Add("Bates");
		table.Columns.Add("Image");
		table.Rows.Add("IMG1", "IMG1_0001", page);
		// The second page's file does not exist: one error row, and only the first page is
		// attached.
		table.Rows.Add("IMG1", "IMG1_0002", Path.Combine(_dir, "gone.tif"));
		var job = new ImportImageApi(Auth()).CreateImportJob();
		job.ConfigureJob(new ImportImageJobSettings
		{
			WorkspaceArtifactId = 1001, DestinationFolderArtifactId = 1002, IdentityFieldId = 1003,
			SelectedIdentifierFieldName = "Control Number", DocumentIdentifierField = "Control Number",
			BatesNumberField = "Bates", FileLocationField = "Image",
			NativeFileCopyMode = NativeFileCopyModeEnum.CopyFiles, OverwriteMode = OverwriteModeEnum.AppendOverlay
		});
		JobCompleteReport report = null;
		job.OnComplete += (s, r) => report = r;
		job.Execute(table);

		Assert.Equal(1, report.ErrorRowCount);
		Assert.Equal("IMG1_0001", _server.Data.Workspaces[0].Documents.Single().Images.Single().PageID);
	}

	[Fact]
	public void Folders_CreateListAndRoot_AndIdentifierQuery()
	{
		using var folders = new FolderManagerApi(Auth());
		Assert.Equal(1002, folders.WorkspaceRootFolder(1001).ArtifactId);
		var id = folders.CreateFolder(1001, 1002, "Inbox");
		var child = folders.ChildFolders(1001, 1002).Single();
		Assert.Equal((id, "Inbox", 1002), (child.ArtifactId, child.Name, child.ParentFolderId));
		Assert.Equal(id, folders.QueryRelFolders(1001, "'Name' == 'Inbox'", 10).Results.Single().Artifact.ArtifactID);

		Assert.Equal("Control Number", new ObjectManagerApi(Auth()).QueryIdentifierRelativityObject(1001, "Document").Name);
	}

	[Fact]
	public void PropertyTransfer_RenamesConvertsEnumsAndEnforcesRequired()
	{
		var target = new kCura.Relativity.DataReaderClient.Settings();
		var settings = new ImportJobSettings
		{
			WorkspaceArtifactId = 7, DestinationFolderArtifactId = 3, DestinationFolderArtifactID = 3, IdentityFieldId = 1,
			SelectedIdentifierFieldName = "Id", NativeFilePathSourceFieldName = "", NativeFileCopyMode = NativeFileCopyModeEnum.SetFileLinks,
			OverwriteMode = OverwriteModeEnum.Overlay
		};
		// WorkspaceArtifactId lands in CaseArtifactId, enums map across types by member, and
		// AuditLevel comes out as NoAudit without the test setting one.
		PropertyTransfer.CopyProperties(settings, target);
		Assert.Equal(7, target.CaseArtifactId);
		Assert.Equal(kCura.Relativity.DataReaderClient.NativeFileCopyModeEnum.SetFileLinks, target.NativeFileCopyMode);
		Assert.Equal(kCura.Relativity.DataReaderClient.OverwriteModeEnum.Overlay, target.OverwriteMode);
		Assert.Equal(kCura.EDDS.WebAPI.BulkImportManagerBase.ImportAuditLevel.NoAudit, target.AuditLevel);

		// A required property left null makes the copy throw, naming that property.
		settings.IdentityFieldId = null;
		var error = Assert.Throws<RelativityApiException>(() => PropertyTransfer.CopyProperties(settings, target));
		Assert.Contains("IdentityFieldId", error.Message);
	}
}
