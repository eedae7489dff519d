using System.Collections.Generic;
using System.Linq;

namespace VELMELIA.Communicator.Parquet
{
    /// <summary>
    /// Only use used in <see cref="CommunicatorParquetWriterOptions"/>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal sealed class EnumerableConverter<T> :
        ParquetConverter<IEnumerable<T>, IEnumerable<T>>
    {
        /// <summary>
        /// Reading returns the stored array as is; writing copies the source into an array so the
        /// writer can index it.
        /// </summary>
        public override IEnumerable<T> ConvertBack(IEnumerable<T> output) => output;

        public override IEnumerable<T> ConvertTo(IEnumerable<T> source) => source.ToArray();
    }
}
