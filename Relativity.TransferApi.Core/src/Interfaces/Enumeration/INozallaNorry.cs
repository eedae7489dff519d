using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Adapters;
using System;

namespace Relativity.TransferApi.Core.Interfaces.Enumeration
{
	internal interface INozallaNorry
	{
		/// <summary>
		/// Only files carry a size; directories may take an isEmpty flag instead, and the last
		/// overload starts from an existing directory node.
		/// </summary>
		IFile CreateFile(string name, INode parentNode, DateTime modified, long size);
		IDirectory CreateDirectory(string name, INode parentNode, DateTime modified);
		IDirectory CreateDirectory(string name, INode parentNode, DateTime modified, bool isEmpty);
		IDirectory CreateDirectory(IDirectory directoryNode, bool isEmpty);
	}
}
