namespace VELMELIA.GenUtils.Sql
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.Common;

    /// <summary>
    /// A forward-only data reader over a list of objects, one row per item, for bulk copy.
    /// Derived classes say how many columns there are, map a column name to its index and read
    /// a column's value from an item.
    /// </summary>
    public abstract class CustomDataReader<T> : DbDataReader
    {
        /// <summary>
        /// Only the reference is kept, so changes to the caller's list during reading change what
        /// Read and GetValue see.
        /// </summary>
        private readonly IList<T> SourceData;

        /// <summary>
        /// -1 is before the first row and Count is past the last; GetValue throws in both states.
        /// </summary>
        private int currentIndex = -1;

        private bool isClosed;

        protected CustomDataReader(IList<T> sourceData)
        {
            SourceData = sourceData ?? throw new ArgumentNullException(nameof(sourceData));
        }

        /// <summary>
        /// The number of columns each item gives.
        /// </summary>
        protected abstract int PropertyCount { get; }

        /// <summary>
        /// The column index of a column name.
        /// </summary>
        protected abstract int GetPropertyIndex(string name);

        /// <summary>
        /// The value of one column of an item; null is read as DBNull.
        /// </summary>
        protected abstract object GetPropertyValue(T sourceObject, int propertyIndex);

        public override int Depth => 0;

        public override int FieldCount => PropertyCount;

        /// <summary>
        /// Stays true for a non-empty list even after the rows are used up or the reader is closed.
        /// </summary>
        public override bool HasRows => SourceData.Count > 0;

        public override bool IsClosed => isClosed;

        /// <summary>
        /// -1 marks that no rows were changed, as for a SELECT.
        /// </summary>
        public override int RecordsAffected => -1;

        public override object this[int ordinal] => GetValue(ordinal);

        public override object this[string name] => GetValue(GetOrdinal(name));

        public override void Close()
        {
            isClosed = true;
        }

        public override bool NextResult() => false;

        public override bool Read()
        {
            // Once closed or exhausted, the position is pinned at Count, so later Read calls keep
            // returning false and GetValue keeps throwing.
            if (isClosed || currentIndex + 1 >= SourceData.Count)
            {
                currentIndex = SourceData.Count;
                return false;
            }

            currentIndex++;
            return true;
        }

        public override int GetOrdinal(string name) => GetPropertyIndex(name);

        /// <summary>
        /// Names are the ordinal as text, e.g. column 2 is named "2".
        /// </summary>
        public override string GetName(int ordinal) => ordinal.ToString();

        public override object GetValue(int ordinal)
        {
            if (currentIndex < 0 || currentIndex >= SourceData.Count)
            {
                throw new InvalidOperationException("The reader is not positioned on a row.");
            }

            return GetPropertyValue(SourceData[currentIndex], ordinal) ?? DBNull.Value;
        }

        public override int GetValues(object[] values)
        {
            // Fills as many slots as both the array and the row have, e.g. 3 for a 3-slot array
            // and 5 columns.
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }

            return count;
        }

        public override bool IsDBNull(int ordinal) => GetValue(ordinal) is DBNull;

        public override Type GetFieldType(int ordinal)
        {
            // Before the first Read there is no row, so the type falls back to object, as it does
            // for a null value.
            var value = currentIndex >= 0 && currentIndex < SourceData.Count ? GetValue(ordinal) : null;
            return value == null || value is DBNull ? typeof(object) : value.GetType();
        }

        public override string GetDataTypeName(int ordinal) => GetFieldType(ordinal).Name;

        /// <summary>
        /// These casts unbox the stored value directly, so it must be exactly that type; a boxed
        /// int read through GetInt64, or DBNull, throws InvalidCastException.
        /// </summary>
        public override bool GetBoolean(int ordinal) => (bool)GetValue(ordinal);

        public override byte GetByte(int ordinal) => (byte)GetValue(ordinal);

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var bytes = (byte[])GetValue(ordinal);
            if (buffer == null)
            {
                // A null buffer returns the full length, so callers can size a buffer before
                // copying.
                return bytes.Length;
            }

            // Copies the smaller of length and the bytes left after dataOffset, e.g. 10 bytes,
            // offset 4 and length 8 copy 6.
            int count = (int)Math.Min(length, bytes.Length - dataOffset);
            Array.Copy(bytes, dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override char GetChar(int ordinal) => (char)GetValue(ordinal);

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            var chars = GetString(ordinal).ToCharArray();
            if (buffer == null)
            {
                return chars.Length;
            }

            int count = (int)Math.Min(length, chars.Length - dataOffset);
            Array.Copy(chars, dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override DateTime GetDateTime(int ordinal) => (DateTime)GetValue(ordinal);

        public override decimal GetDecimal(int ordinal) => (decimal)GetValue(ordinal);

        public override double GetDouble(int ordinal) => (double)GetValue(ordinal);

        public override float GetFloat(int ordinal) => (float)GetValue(ordinal);

        public override Guid GetGuid(int ordinal) => (Guid)GetValue(ordinal);

        public override short GetInt16(int ordinal) => (short)GetValue(ordinal);

        public override int GetInt32(int ordinal) => (int)GetValue(ordinal);

        public override long GetInt64(int ordinal) => (long)GetValue(ordinal);

        public override string GetString(int ordinal) => (string)GetValue(ordinal);

        /// <summary>
        /// DbEnumerator yields one record per remaining row, advancing this same reader.
        /// </summary>
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
    }
}
