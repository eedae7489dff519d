namespace VELMELIA.Communicator.Parquet
{
    /// <summary>
    /// Only used in <see cref="CommunicatorParquetWriterOptions"/>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal sealed class SameTypeConverter<T>: ParquetConverter<T, T>
    {
        /// <summary>
        /// Values pass through unchanged in both directions.
        /// </summary>
        public override T ConvertBack(T output) => output;

        public override T ConvertTo(T source) => source;
    }
}
