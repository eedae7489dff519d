/*
 * Supplies the base assembly info provider with this telemetry assembly's name, so the versions it
 * reports come from this assembly.
 */
using System.Reflection;
using CallaRo.Core.Utility;

namespace CallaRo.TelemetrySinks.Utility
{
	internal class TelemetrySinksAssemblyInfoProvider : AssemblyInfoProvider
	{
		protected override AssemblyName GetAssemblyName()
		{
			return Assembly.GetExecutingAssembly().GetName();
		}
	}
}
