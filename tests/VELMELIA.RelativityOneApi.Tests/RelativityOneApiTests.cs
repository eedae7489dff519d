using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Relativity.Import.V1.Models.Settings;
using RelativityPlatform;
using VELMELIA.RelativityApi.Common.Enums;
using VELMELIA.RelativityOneApi.Authorization;
using VELMELIA.RelativityOneApi.Authorization.Credentials;
using VELMELIA.RelativityOneApi.Folders;
using VELMELIA.RelativityOneApi.Import;
using VELMELIA.RelativityOneApi.ProgressHandler;
using Xunit;

/// <summary>
/// Each test gets a fresh instance, so every test has its own temp folder and its own in-process
/// platform server, both torn down in Dispose.
/// </summary>
public sealed class RelativityOneApiTests : IDisposable
{
	private readonly PlatformServer _server;
	private readonly string _dir = Path.Combine(Path.GetTempPath(), "relone-" + Guid.NewGuid().ToString("N"));

	public RelativityOneApiTests()
	{
		Directory.CreateDirectory(_dir);
		var data = new PlatformData();
		data.Users.Add(new PlatformUser { Name = "anna", Password = "pw" });
		data.OAuthClients.Add(new OAuthClient { ClientId = "portal", ClientSecret = "s3cret" });
		// The IDs 2001 to 2005 set here are the ones the assertions below look up directly.
		var workspace = new PlatformWorkspace { ArtifactID = 2001, Name = "Cloud Matter", RootFolderID = 2002 };
		// Only this field sets Category. The fields test expects it alone to come back as the
		// identifier.
		workspace.Fields.Add(new PlatformField { ArtifactID = 2003, Name = "Control Number", Category = 2 });
		workspace.Fields.Add(new PlatformField { ArtifactID = 2004, Name = "Custodian" });
		workspace.Folders.Add(new PlatformFolder { ArtifactID = 2005, Name = "Mail", ParentID = 2002 });
		data.Workspaces.Add(workspace);
		_server = new PlatformServer(data);
		_server.Start();
	}

	/// <summary>
	/// The default secret matches the registered "portal" client. Any other value makes the token
	/// request fail with invalid_client.
	/// </summary>
	private RelOneAuthInfo Auth(string secret = "s3cret") => new RelOneAuthInfo
	{
		InstanceUrl = _server.BaseAddress.TrimEnd('/'),
		OAuthCredentials = new OAuthCredentials("portal", secret, "anna", "pw")
	};

	public void Dispose()
	{
		_server.Dispose();
		Directory.Delete(_dir, true);
	}

	[Fact]
	public void CheckAuthInfo_NeedsTheKnownClient()
	{
		Assert.True(new RelOneAuthApi(Auth()).CheckAuthInfo(out _));
		Assert.False(new RelOneAuthApi(Auth("nope")).CheckAuthInfo(out var message));
		Assert.Contains("invalid_client", message);
	}

	[Fact]
	public void WorkspacesFieldsAndFolders_ComeFromThePlatform()
	{
		var api = new ImportApiRelOne(Auth());
		Assert.Equal("Cloud Matter", api.Workspaces().Single().Name);
		var fields = api.WorkspaceFields(2001, 10).ToList();
		Assert.Equal(new[] { "Control Number", "Custodian" }, fields.Select(f => f.FieldName));
		Assert.True(fields[0].IsIdentifier && !fields[1].IsIdentifier);

		var folders = new FolderManagerApiRelOne(Auth());
		Assert.Equal(2002, folders.WorkspaceRootFolder(2001).ArtifactId);
		Assert.Equal("Mail", folders.ChildFolders(2001, 2002).Single().Name);
	}

	[Fact]
	public void ImportJob_ReadsTheLoadFileAndImageFileAndReturnsLineErrors()
	{
		// Load file cells are wrapped in the q quote and joined by the c delimiter.
		const char c = '\u0014', q = 'þ';
		File.WriteAllText(Path.Combine(_dir, "a.txt"), "native");
		File.WriteAllBytes(Path.Combine(_dir, "p1.tif"), new byte[] { 1 });
		string Row(params string[] cells) => string.Join(c.ToString(), cells.Select(x => q + x + q));
		var dat = Path.Combine(_dir, "VOL1.DAT");
		File.WriteAllText(dat, string.Join("\r\n", Row("Control Number", "Custodian", "Native", "Folder"),
			Row("D1", "Bo", "a.txt", @"\Mail\2020"), Row("", "Cy", "", ""), Row("D3", "Di", "missing.txt", "")) + "\r\n", Encoding.UTF8);
		var opt = Path.Combine(_dir, "VOL1.OPT");
		File.WriteAllText(opt, "D1,VOL001,p1.tif,Y,,,1\r\nD9,VOL001,p9.tif,Y,,,1\r\n");

		var job = new ImportApiRelOne(Auth()).CreateImportJob();
		// A short poll interval keeps the wait for the job state small.
		job.PollInterval = TimeSpan.FromMilliseconds(20);
		job.ConfigureJob(new ImportJobSettings
		{
			WorkspaceId = 2001, ClientName = "2001-ApiCall", SourceDATFilePath = dat, SourceOPTFilePath = opt,
			NativeFilePathIndex = 2, RelativityFolderNameIndex = 3, IncludeNatives = true, IncludeImages = true,
			OverwriteModeEnum = OverwriteModeEnum.AppendOverlay,
			FieldMappings = new List<FieldMapping> { new FieldMapping { ColumnIndex = 0, Field = "Control Number" }, new FieldMapping { ColumnIndex = 1, Field = "Custodian" } }
		});
		JobCompleteReportRelOne report = null;
		var progress = new List<RelOneJobProgress>();
		job.OnComplete += (s, r) => report = r;
		var errors = job.Execute(progress.Add, CancellationToken.None).Result;

		Assert.NotNull(report);
		Assert.Equal(new[] { 3, 4, 2 }, errors.Select(e => e.LineNumber));
		Assert.Contains("does not exist", errors[1].ErrorDetails[0].ErrorMessage);
		Assert.Equal("D9", errors[2].ObjectIdentifier);
		Assert.Equal(JobState.Completed, progress.Last().State);
		// The 3 data rows plus the 2 image lines give 5 processed items.
		Assert.Equal(5, progress.Last().ProcessedItems);

		var workspace = _server.Data.Workspaces[0];
		var document = workspace.Documents.Single();
		Assert.Equal("Bo", document.Values["Custodian"]);
		// The folder column \Mail\2020 places the document in a new "2020" folder under the
		// existing "Mail" folder.
		Assert.Equal("2020", workspace.Folders.Single(f => f.ArtifactID == document.FolderID).Name);
		Assert.Equal("p1.tif", Path.GetFileName(document.Images.Single().Path));
	}

	[Fact]
	public void BuildDocumentSettings_FollowsTheJobSettings()
	{
		var settings = ImportJobRelativityOne.BuildDocumentSettings(new ImportJobSettings
		{
			OverwriteModeEnum = OverwriteModeEnum.Overlay, IncludeNatives = false, NativeFilePathIndex = 2,
			IncludeExtractedText = true, ExtractedTextFileIndex = 4
		});
		Assert.Equal(OverlayMode.Overlay, settings.Overlay.Mode);
		// Native stays null because IncludeNatives is false, even though a native column index is
		// set.
		Assert.Null(settings.Native);
		Assert.Null(settings.Folder);
		Assert.True(settings.Fields.FieldMappings.Single(m => m.Field == "Extracted Text").ContainsFilePath);
	}
}
