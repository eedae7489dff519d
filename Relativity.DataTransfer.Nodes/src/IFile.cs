/*
 * File node contract adding size, modification time and extension to INode.
 */
using System;

namespace Relativity.DataTransfer.Nodes
{
	public interface IFile : INode
	{
		long Size { get; }
		DateTime Modified { get; }
		string Extension { get; }
	}
}
