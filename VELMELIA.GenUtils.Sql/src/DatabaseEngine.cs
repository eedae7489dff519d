using System;

namespace VELMELIA.GenUtils.Sql
{
	/// <summary>
	/// What are the engines that we support, this is used in factory creation
	/// </summary>
	[Flags]
	public enum DatabaseEngine
	{
		/// <summary>
		/// Values are bit flags so engines can be combined; bit 0 is unused, MSAccess starts at 2.
		/// </summary>
		None		= 0,
		MSAccess	= 1 << 1,
		SqlServer	= 1 << 2
	}
}
