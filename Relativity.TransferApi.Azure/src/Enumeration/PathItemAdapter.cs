/*
 * Converts Azure Data Lake path metadata into nodes through the CreateDirectory and CreateFile
 * calls of the injected _nozallaNorry. Directories get their last-modified time in UTC, and files
 * also carry their content length. Names from a listing's PathItem are cut down to their last path
 * segment. AdaptSelf rebuilds an existing directory node with an emptiness flag.
 */
using Azure.Storage.Files.DataLake.Models;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Enumeration;

namespace Relativity.TransferApi.Azure.Enumeration
{
	internal sealed class PathItemAdapter : IPathItemAdapter
	{
		private readonly INozallaNorry _nozallaNorry;

		internal PathItemAdapter(INozallaNorry nozallaNorry)
		{
			_nozallaNorry = nozallaNorry;
		}

		/// <inheritdoc />
		public INode Adapt(string name, INode parent, PathProperties pathProperties)
		{
			return pathProperties.IsDirectory
				? _nozallaNorry.CreateDirectory(name, parent, pathProperties.LastModified.UtcDateTime)
				: _nozallaNorry.CreateFile(name, parent, pathProperties.LastModified.UtcDateTime, pathProperties.ContentLength);
		}

		/// <inheritdoc />
		public INode Adapt(PathItem pathItem, INode parent)
		{
			string name = GetName(pathItem);
			return pathItem.IsDirectory is true
				? _nozallaNorry.CreateDirectory(name, parent, pathItem.LastModified.UtcDateTime)
				: _nozallaNorry.CreateFile(name, parent, pathItem.LastModified.UtcDateTime, pathItem.ContentLength ?? 0L);
		}

		/// <inheritdoc />
		public INode AdaptSelf(IDirectory selfNode, bool isEmpty)
		{
			return _nozallaNorry.CreateDirectory(selfNode, isEmpty: isEmpty);
		}

		private static string GetName(PathItem pathItem)
		{
			return pathItem.Name.GetLastSegmentSeparated(AzureConstants.PathSeparator);
		}
	}
}
