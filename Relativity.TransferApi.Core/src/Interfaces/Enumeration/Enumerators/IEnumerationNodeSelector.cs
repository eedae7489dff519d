using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Enumerators;
using Relativity.TransferApi.Core.Enumeration.Enumerators.Selectors;
using Relativity.TransferApi.Core.Interfaces.Enumeration;

namespace Relativity.TransferApi.Core.Interfaces.Enumeration.Enumerators
{
	internal interface IEnumerationNodeSelector
	{
		/// <summary>
		/// Two independent checks: a node can be returned, descended into, both or neither.
		/// </summary>
		bool AddToResult(INode node);
		bool AddToEnumerate(INode node);
	}
}
