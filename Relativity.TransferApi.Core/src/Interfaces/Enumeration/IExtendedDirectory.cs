using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Adapters;
using System;

namespace Relativity.TransferApi.Core.Interfaces.Enumeration
{
	internal interface IExtendedDirectory
	{
		/// <summary>
		/// Matches the isEmpty flag taken by INozallaNorry.CreateDirectory overloads.
		/// </summary>
		bool IsEmpty { get; }
	}
}
