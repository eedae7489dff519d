/*
 * Builds each exported document's logical directory by joining the configured virtual path root
 * with that document's entry in a path dictionary built beforehand. The root's slash-separated
 * segments, minus the first, are rejoined with backslashes, then both parts are combined with
 * separators normalized.
 */
namespace DiscoveryPortal.Jobs.Ixvaro.DataSource.FieldReaders
{
	using System.Collections.Generic;
	using System.Linq;
	using DiscoveryPortal.Common;

	using DiscoveryPortal.Ixvaro.Document;
	using DiscoveryPortal.Ixvaro.Fields;
	using DiscoveryPortal.Ixvaro;

	using DiscoveryPortal.Jobs.Relativity;

	internal sealed class LogicalPathReader : FieldReader
	{
		#region Fields

		private readonly IxvaroDataSourceConfiguration configuration;

		private readonly IDictionary<IxvaroDocumentId, string> paths;

		#endregion

		#region Constructors and Destructors

		public LogicalPathReader(IxvaroDataSourceConfiguration configuration, IDictionary<IxvaroDocumentId, string> paths)
			: base(IxvaroFieldIds.LogicalDirectory, typeof(string))
		{
			this.configuration = configuration;
			this.paths = paths;
		}

		#endregion

		#region Public Methods and Operators

		public override object Read(IxvaroExportDocument document, IxvaroCase ixvaroCase)
		{
			// Example: a root of "/a/b" splits into "", "a", "b"; skipping the first segment
			// leaves "a\b".
			string root = string.Join("\\", this.configuration.VirtualPathRoot.Split('/').Skip(1));
			// A document id that is missing from the paths dictionary makes this lookup throw.
			string path = this.paths[document.Id];
			return PathCombine(root, path);
		}

		#endregion

		#region Methods

		private static string PathCombine(params string[] parts)
		{
			// The final Replace collapses each doubled backslash left by the join into one.
			return string.Join(DirectoryPath.DirectorySeparatorChar.ToString(), parts.Select(p => p.AddBackslash()).ToArray())
				.RemoveBackslash()
				.Replace(@"\\", @"\");
		}

		#endregion
	}
}
