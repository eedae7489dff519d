/*
 * Source kinds; the builder sets only Opticon or LoadFile, never MSAccessFile.
 */
namespace Relativity.Import.V1.Models.Sources
{
	public enum DataSourceType
	{
		Unknown = 0,
		Opticon = 1,
		LoadFile = 2,
		MSAccessFile = 3
	}
}
