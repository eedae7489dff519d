namespace VELMELIA.GenUtils.Sql
{
    using System.Collections.Generic;

    /// <summary>
    /// Generates a data reader with a single value pulled from the base object.
    /// </summary>
    public sealed class SingleValueCustomDataReader<T> : CustomDataReader<T>
    {
        /// <summary>
        /// Exposes each list item as a single column, which suits bulk-loading a list of scalar
        /// values.
        /// </summary>
        public SingleValueCustomDataReader(IList<T> sourceData) : base(sourceData)
        {
        }

        /// <inheritdoc />
        protected sealed override int PropertyCount => 1;

        /// <inheritdoc />
        protected sealed override int GetPropertyIndex(string name)
        {
            // Every column name maps to index 0 because the reader has only one column.
            return 0;
        }

        /// <inheritdoc />
        protected sealed override object GetPropertyValue(T sourceObject, int propertyIndex)
        {
            // The item itself is the column value; the index is ignored.
            return sourceObject;
        }
    }
}
