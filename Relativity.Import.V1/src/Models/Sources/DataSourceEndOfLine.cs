/*
 * Line endings set by the builder's WithEndOfLineFor methods; Windows is zero, the default.
 */
namespace Relativity.Import.V1.Models.Sources
{
	public enum DataSourceEndOfLine
	{
		Windows,
		Linux,
		Mac
	}
}
