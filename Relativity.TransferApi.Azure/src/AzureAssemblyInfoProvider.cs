/*
 * Gives the AssemblyInfoProvider base the name of the assembly that contains this class, read at
 * run time by reflection.
 */
using System.Reflection;

using Relativity.TransferApi.Core;

namespace Relativity.TransferApi.Azure
{
	/// <summary>
	/// API library information provider.
	/// </summary>
	internal class AzureAssemblyInfoProvider : AssemblyInfoProvider
	{
		protected override AssemblyName GetAssemblyName()
		{
			return Assembly.GetExecutingAssembly().GetName();
		}
	}
}
