using System;
using Relativity.DataTransfer.Nodes;
using Relativity.DataTransfer.Nodes.PathConversion;
using Xunit;

namespace Relativity.DataTransfer.Nodes.Tests
{
	// Runs under Mono on Linux, where the Linux path rules apply.
	public class NodeParserTests
	{
		[Fact]
		public void ParsesFileAndDirectoryPathsIntoNodeTrees()
		{
			IFile file = NodeParser.Node().WithContext(NullNodeContext.Instance).WithPath("/data/in/report.pdf").Parse<IFile>();

			Assert.Equal("report.pdf", file.Name);
			Assert.Equal("/data/in/report.pdf", file.AbsolutePath);
			Assert.True(file.IsFile());
			Assert.Equal("/data/in", file.Parent.AbsolutePath);
			// Above the file come "in" and then "data", then the drive, and the root sits above
			// the drive.
			INode drive = file.Parent.Parent.Parent;
			Assert.True(drive.IsDrive());
			Assert.True(drive.Parent.IsRoot());
			Assert.Equal(64, file.HashedName.Length);

			IDirectory directory = NodeParser.Node().WithContext(NullNodeContext.Instance).WithPath("/data/in/").Parse<IDirectory>();
			Assert.Equal("in", directory.Name);
			// A trailing slash parses as a directory, and it equals the file's parent node.
			Assert.Equal(file.Parent, directory);
		}

		[Fact]
		public void RejectsWhatIsNoFileOrUnsupported()
		{
			// "/" is a drive, not a file: Parse throws, and TryParse returns false instead.
			INodeParser parser = NodeParser.Node().WithContext(NullNodeContext.Instance).WithPath("/");
			Assert.Throws<InvalidPathException>(() => parser.Parse<IFile>());
			Assert.False(parser.TryParse(out IFile _));
			// Asking for the concrete LocalDrive type fails with InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => parser.Parse<LocalDrive>());
			Assert.Throws<ArgumentNullException>(() => NodeParser.Node().WithContext(null));
		}

		[Fact]
		public void DrivesRefuseTotals()
		{
			IDirectory drive = NodeParser.Node().WithContext(NullNodeContext.Instance).WithPath("/").Parse<IDirectory>();
			// Drives refuse SetTotalSize, and the message names the property.
			var error = Assert.Throws<NotSupportedException>(() => drive.SetTotalSize(1));
			Assert.Contains("TotalSize", error.Message);
			Assert.Equal("LocalRoot", LocalRoot.Instance.Name);
			Assert.Equal("RemoteRoot", RemoteRoot.Instance.Name);
		}

		[Fact]
		public void CanonicalFormsFollowThePathKind()
		{
			var factory = new CanonicalFormConverterFactory();
			// Under Linux rules a forward-slash path counts as remote even with doubled slashes;
			// UNC and drive-letter paths count as local.
			Assert.IsType<RemoteCanonicalFormConverter>(factory.Create("/share//dir/"));
			Assert.IsType<LocalCanonicalFormConverter>(factory.Create(@"\\server\share\dir"));
			Assert.IsType<LocalCanonicalFormConverter>(factory.Create(@"C:\dir"));
		}
	}
}
