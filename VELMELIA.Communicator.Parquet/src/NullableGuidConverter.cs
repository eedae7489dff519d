/*
 * Maps nullable Guid values to strings, with null standing for a missing value in both directions.
 */
using Parquet.Data;
using System;

namespace VELMELIA.Communicator.Parquet
{
    sealed class NullableGuidConverter : ParquetConverter<Guid?, string>
    {
        public override Guid? ConvertBack(string output)
        {
            // Empty text reads back as null rather than failing to parse.
            return string.IsNullOrEmpty(output) ? null
                : (Guid?)Guid.Parse(output);
        }

        public override string ConvertTo(Guid? source)
        {
            return !source.HasValue ? null : source.ToString()!;
        }
    }
}
