/*
 * Declares an untyped conversion signature that takes and returns object.
 */
namespace VELMELIA.Communicator.Parquet
{
    delegate object ParquetConverterDelegate(object source);
}
