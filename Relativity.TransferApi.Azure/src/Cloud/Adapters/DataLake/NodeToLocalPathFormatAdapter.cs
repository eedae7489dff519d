using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.DataLake;
using Relativity.TransferApi.Core.Interfaces.Utility;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.DataLake
{
	/// <summary>
	/// Formats node's absolute path to local path 
	/// </summary>
	internal class NodeToLocalPathFormatAdapter : INodeToPathFormatAdapter
	{
		private readonly char _invalidSeparator;
		private readonly char _correctSeparator;

		public NodeToLocalPathFormatAdapter(ICrossPlatform crossPlatform)
		{
			// On Windows '/' becomes '\'; on other systems the other way round.
			_invalidSeparator = crossPlatform.IsWindows
				? PathConstants.UnixSingleCharDirectorySeparator
				: PathConstants.WindowsSingleCharDirectorySeparator;

			_correctSeparator = crossPlatform.IsWindows
				? PathConstants.WindowsSingleCharDirectorySeparator
				: PathConstants.UnixSingleCharDirectorySeparator;
		}

		/// <summary>
		/// Formats node's absolute path to local path 
		/// </summary>
		/// <param name="node">node we want to format to data lake path</param>
		/// <returns>formatted local path</returns>
		public string Adapt(INode node)
		{
			// Unlike the string overload, this does not trim leading separators, so a node's
			// absolute root is kept.
			return node.AbsolutePath.Replace(_invalidSeparator, _correctSeparator);			
		}

		/// <inheritdoc />
		public string Adapt(string path)
		{
			return path.Replace(_invalidSeparator, _correctSeparator).TrimStart(_correctSeparator);
		}
	}
}
