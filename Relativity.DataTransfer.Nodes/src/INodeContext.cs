/*
 * Node context comparable for equality, carrying an artifact id plus fileshare name and path.
 */
using System;

namespace Relativity.DataTransfer.Nodes
{

	public interface INodeContext : IEquatable<INodeContext>
	{
		int ArtifactId { get; }
		string FileshareName { get; }
		string FilesharePath { get; }
	}
}
