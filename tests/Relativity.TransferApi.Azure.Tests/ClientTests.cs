/*
 * Unit tests for parts of the Azure transfer client that need no live storage account: credential
 * kinds, blob node paths, fallback on a bad feature-toggle value, and the file-backed journal
 * store. Temp folders are made under a fresh Guid in the temp path and are left in place
 * afterwards.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Authentication;
using Relativity.TransferApi.Azure.Clients;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Journal;
using Relativity.TransferApi.Azure.Nodes;
using Relativity.TransferApi.Azure.Toggles;
using Relativity.TransferApi.Core.Toggles;
using Relativity.TransferApi.Core.Utility;
using Serilog;
using Xunit;

namespace Relativity.TransferApi.Azure.Tests
{
	public class ClientTests
	{
		private sealed class SasProvider : IAuthenticationProvider
		{
			public Task<TapiStorageCredentials> GetStorageCredentialsAsync(CancellationToken cancellationToken) =>
				Task.FromResult(new TapiStorageCredentials("?sv=2020-08-04&sp=rl&sig=abc"));
		}

		/// <summary>
		/// A logger with no sinks configured, so log output is discarded; each access builds a new
		/// one.
		/// </summary>
		private static ILogger Logger => new LoggerConfiguration().CreateLogger();

		[Fact]
		public void Credentials_TellTheirKind()
		{
			var sas = new TapiStorageCredentials("?sv=2020-08-04&sp=rl&sig=abc");
			// The one-argument constructor yields a SAS credential, and the
			// account-plus-base64-key constructor yields a shared-key credential that keeps the
			// account name.
			var key = new TapiStorageCredentials("account", Convert.ToBase64String(new byte[] { 1, 2, 3, 4 }));

			Assert.True(sas.IsSAS);
			Assert.False(sas.IsSharedKey);
			Assert.True(key.IsSharedKey);
			Assert.Equal("account", key.AccountName);
		}

		[Fact]
		public void AzureNodeBuilder_BuildsNodesUnderTheContainer()
		{
			var account = new Uri("http://127.0.0.1:10000/devstoreaccount1");
			IDirectory directory = AzureNodeBuilder.Blob.WithContext("container", account).WithRelativePath("a/b").CreateDirectory();
			// With no relative path the directory is the container itself, which the next asserts
			// treat as a drive.
			IDirectory root = AzureNodeBuilder.Blob.WithContext("container", account).CreateDirectory();

			Assert.Equal("b", directory.Name);
			Assert.Equal("container", directory.Context.FileshareName);
			// The account URI already has a path segment; the container name and then the relative
			// path are appended after it.
			Assert.Equal("http://127.0.0.1:10000/devstoreaccount1/container/a/b", AzureNodeHelper.ToAzureAbsolutePath(directory));
			Assert.True(root.IsDrive());
		}

		[Fact]
		public void Toggles_FallBackToTheDefaultsOnABadValueInTheConfigFile()
		{
			var dir = Path.Combine(Path.GetTempPath(), "t072", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// The config file puts FileTelemetryFeature to "yes" in the featureToggles section, a
			// value that is not a boolean.
			File.WriteAllText(Path.Combine(dir, "Relativity.TransferApi.Azure.dll.config"), "<configuration><configSections>" +
				"<section name=\"featureToggles\" type=\"System.Configuration.AppSettingsSection, System.Configuration, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a\"/>" +
				"</configSections><featureToggles><add key=\"FileTelemetryFeature\" value=\"yes\"/></featureToggles></configuration>");
			var factory = new TogglesSourceFactory(new ConfigurationProvider(dir, dir), new AzureAssemblyInfoProvider(), Logger);

			// The feature reads as enabled, so the bad value was ignored and the feature's
			// default, which is on, applies.
			Assert.True(new InMemoryToggleProvider(Logger, factory.CreateSource()).IsEnabled<FileTelemetryFeature>());
		}

		[Fact]
		public void FileJournalStreamProvider_KeepsAndDeletesJournals()
		{
			var dir = Path.Combine(Path.GetTempPath(), "t072", Guid.NewGuid().ToString("N"));
			// The test never creates dir; the GetFiles call at the end succeeding shows the
			// provider made it.
			var provider = new FileJournalStreamProvider(Logger, dir);
			var id = Guid.NewGuid();

			using (Stream stream = provider.CreateStream(id))
			{
				stream.WriteByte(7);
			}

			// Opening the same id again returns the existing journal with its one byte, not a
			// fresh empty file.
			using (Stream again = provider.CreateStream(id))
			{
				Assert.Equal(1, again.Length);
			}

			provider.DeleteJournal(id);
			// DeleteJournal removes the journal file but leaves its folder.
			Assert.Empty(Directory.GetFiles(dir));
		}
	}
}
