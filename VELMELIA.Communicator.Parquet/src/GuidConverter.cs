/*
 * Maps Guid values to strings and parses them back when reading.
 */
using System;

namespace VELMELIA.Communicator.Parquet
{
    sealed class GuidConverter : ParquetConverter<Guid, string>
    {
        public override Guid ConvertBack(string output)
        {
            // Throws on null or malformed text.
            return Guid.Parse(output);
        }

        public override string ConvertTo(Guid source)
        {
            return source.ToString();
        }
    }
}
