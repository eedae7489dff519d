using Relativity.TransferApi.Core;
using System;
using System.Diagnostics;
using System.IO.Abstractions;
using System.Reflection;
using System.Threading;

namespace Relativity.TransferApi.Core.Interfaces.Utility
{
	/// <summary>
	/// Name and version of the provider assembly.
	/// </summary>
	internal interface IAssemblyInfoProvider
	{
		string ProviderAssemblyName { get; }
		Version Version { get; }
	}
}
