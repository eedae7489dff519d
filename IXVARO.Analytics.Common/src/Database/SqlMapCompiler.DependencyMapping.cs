namespace IXVARO.Analytics.Common.Database
{
	public partial class SqlMapCompiler
	{
		/// <summary>
		/// Marks a column-to-member mapping: a property mapping or a constructor mapping.
		/// </summary>
		private interface IDependencyMapping
		{
		}
	}
}
