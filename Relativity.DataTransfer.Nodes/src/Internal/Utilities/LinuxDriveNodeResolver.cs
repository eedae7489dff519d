// ReSharper disable once CheckNamespace
namespace Relativity.DataTransfer.Nodes.Internal.Utilities
{
	internal class LinuxDriveNodeResolver
	{
		/// <summary>
		/// Linux has a single root, so no path is needed.
		/// </summary>
		public static IDrive Resolve()
		{
			return new LinuxDrive();
		}
	}
}
