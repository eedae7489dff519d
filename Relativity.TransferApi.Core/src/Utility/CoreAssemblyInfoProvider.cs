/*
 * Supplies AssemblyInfoProvider with the name of the assembly containing this class.
 */
using System.Reflection;

namespace Relativity.TransferApi.Core.Utility
{
	internal class CoreAssemblyInfoProvider : AssemblyInfoProvider
	{
		protected override AssemblyName GetAssemblyName()
		{
			return Assembly.GetExecutingAssembly().GetName();
		}
	}
}
