// Stand-in for the Parquet.Net 3.x data model (Parquet.Data): Field, DataField, Schema and
// DataColumn, as 003 VELMELIA.Communicator.Parquet uses them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Parquet.Data
{
    public abstract class Field
    {
        protected Field(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// A column of values of one CLR type. A nullable value type, a string or a byte[] allows
    /// nulls; an IEnumerable&lt;T&gt; (other than string and byte[]) makes a repeated (list)
    /// column of T.
    /// </summary>
    public class DataField : Field
    {
        public DataField(string name, Type clrType)
            : base(name)
        {
            Type elementType = clrType;
            if (clrType != typeof(string) && clrType != typeof(byte[]))
            {
                Type enumerableType = EnumerableElementType(clrType);
                if (enumerableType != null)
                {
                    IsArray = true;
                    elementType = enumerableType;
                }
            }

            Type underlying = Nullable.GetUnderlyingType(elementType);
            if (underlying != null)
            {
                ClrType = underlying;
                HasNulls = true;
            }
            else
            {
                ClrType = elementType;
                HasNulls = !elementType.IsValueType;
            }
        }

        public Type ClrType { get; }

        public bool HasNulls { get; }

        public bool IsArray { get; }

        /// <summary>
        /// <see cref="ClrType"/>, made nullable when the column allows nulls and is a value type.
        /// </summary>
        public Type ClrNullableIfHasNullsType =>
            HasNulls && ClrType.IsValueType ? typeof(Nullable<>).MakeGenericType(ClrType) : ClrType;

        private static Type EnumerableElementType(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                return type.GetGenericArguments()[0];
            }
            return type.GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(i => i.GetGenericArguments()[0])
                .FirstOrDefault();
        }
    }

    public class Schema
    {
        private readonly Field[] fields;

        public Schema(params Field[] fields)
        {
            this.fields = fields;
        }

        public Schema(IEnumerable<Field> fields)
            : this(fields.ToArray())
        {
        }

        public IReadOnlyList<Field> Fields => fields;

        public DataField[] GetDataFields() => fields.OfType<DataField>().ToArray();
    }

    /// <summary>
    /// The values of one column. For a list column the values of all rows are flat in
    /// <see cref="Data"/>, and <see cref="RepetitionLevels"/> has 0 where a row starts and 1 where
    /// it goes on; a row with an empty list holds one null.
    /// </summary>
    public class DataColumn
    {
        public DataColumn(DataField field, Array data)
            : this(field, data, null)
        {
        }

        public DataColumn(DataField field, Array data, int[] repetitionLevels)
        {
            Field = field ?? throw new ArgumentNullException(nameof(field));
            Data = data ?? throw new ArgumentNullException(nameof(data));
            RepetitionLevels = repetitionLevels;
        }

        public DataField Field { get; }

        public Array Data { get; }

        public int[] RepetitionLevels { get; }

        public bool HasRepetitions => RepetitionLevels != null;
    }
}
