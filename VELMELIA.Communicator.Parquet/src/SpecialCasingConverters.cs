/*
 * Converts between DateTime and the DateTimeOffset type stored in Parquet, in plain and nullable
 * forms, and passes null through unchanged.
 */
using System;

namespace VELMELIA.Communicator.Parquet
{
    /// <summary>
    /// Only used in <see cref="CommunicatorParquetWriterOptions"/>
    /// </summary>
    internal sealed class DateTimeConverter : ParquetConverter<DateTime, DateTimeOffset> 
    {
        /// <summary>
        /// UtcDateTime always returns Kind Utc, so a Local value written out comes back as its UTC
        /// equivalent.
        /// </summary>
        public override DateTime ConvertBack(DateTimeOffset output) => output.UtcDateTime;

        /// <summary>
        /// ToUniversalTime treats an Unspecified kind as local time.
        /// </summary>
        public override DateTimeOffset ConvertTo(DateTime source) => source.ToUniversalTime();
    }

    /// <summary>
    /// Only used in <see cref="CommunicatorParquetWriterOptions"/>
    /// </summary>
    internal sealed class NullableDateTimeConverter : ParquetConverter<DateTime?, DateTimeOffset?>
    {
        /// <summary>
        /// Null stays null in both directions.
        /// </summary>
        public override DateTime? ConvertBack(DateTimeOffset? output)
        {
            if (output == null)
            {
                return null;
            }

            return output.Value.UtcDateTime;
        }

        public override DateTimeOffset? ConvertTo(DateTime? source)
        {
            if (source == null)
            {
                return null;
            }

            return source.Value.ToUniversalTime();
        }
    }
}
