using Polly;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Enumerators;
using System.Collections.Generic;
using System.IO;

namespace Relativity.TransferApi.Core.Interfaces.Enumeration.Enumerators
{
	internal interface IDirectoryEnumeratorGetter
	{
		/// <summary>
		/// Yields plain path strings rather than nodes, for the node at the given absolute path.
		/// </summary>
		IEnumerator<string> GetEnumerator(string nodeAbsolutePath);
	}
}
