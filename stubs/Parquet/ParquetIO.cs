// Stand-in for the Parquet.Net 3.x reader and writer (namespace Parquet): ParquetReader,
// ParquetRowGroupReader, ParquetWriter, ParquetRowGroupWriter, ParquetOptions and
// CompressionMethod. The file itself is written and read by ParquetSharp; this maps the 3.x
// column model (flat values plus repetition levels) to ParquetSharp's typed and jagged arrays.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Parquet.Data;
using ParquetSharp;

namespace Parquet
{
    public enum CompressionMethod
    {
        None,
        Snappy,
        Gzip
    }

    /// <summary>
    /// Reader and writer options; the defaults are all that is used.
    /// </summary>
    public class ParquetOptions
    {
    }

    public class ParquetWriter : IDisposable
    {
        private readonly Schema schema;
        private readonly Stream output;
        private ParquetFileWriter fileWriter;

        public ParquetWriter(Schema schema, Stream output, ParquetOptions formatOptions = null, bool append = false)
        {
            // Appending always throws in this stub. Parquet.Net 3.x accepts append = true and adds
            // row groups to an existing file in the stream.
            if (append)
            {
                throw new NotSupportedException("Appending to a parquet stream is not supported.");
            }
            this.schema = schema ?? throw new ArgumentNullException(nameof(schema));
            this.output = output ?? throw new ArgumentNullException(nameof(output));
        }

        public CompressionMethod CompressionMethod { get; set; } = CompressionMethod.Snappy;

        public ParquetRowGroupWriter CreateRowGroup()
        {
            if (fileWriter == null)
            {
                var fields = schema.GetDataFields();
                var columns = fields.Select(ParquetTypes.ToColumn).ToArray();
                // The CLR type of each field goes into the file's metadata, so a reader gets back
                // the same field types (a timestamp is stored the same for DateTime and DateTimeOffset).
                var metadata = fields.ToDictionary(f => ParquetTypes.MetadataKey(f.Name), f => f.ClrType.FullName);
                fileWriter = new ParquetFileWriter(output, columns, LogicalTypeFactory.Default, ToCompression(CompressionMethod), metadata, true);
            }
            return new ParquetRowGroupWriter(fileWriter.AppendRowGroup(), schema.GetDataFields());
        }

        public void Dispose()
        {
            if (fileWriter != null)
            {
                fileWriter.Close();
                fileWriter.Dispose();
                fileWriter = null;
            }
        }

        private static Compression ToCompression(CompressionMethod method)
        {
            switch (method)
            {
                case CompressionMethod.None: return Compression.Uncompressed;
                case CompressionMethod.Gzip: return Compression.Gzip;
                default: return Compression.Snappy;
            }
        }
    }

    public class ParquetRowGroupWriter : IDisposable
    {
        private readonly RowGroupWriter rowGroupWriter;
        private readonly DataField[] fields;
        private int nextColumn;

        internal ParquetRowGroupWriter(RowGroupWriter rowGroupWriter, DataField[] fields)
        {
            this.rowGroupWriter = rowGroupWriter;
            this.fields = fields;
        }

        /// <summary>
        /// Writes the next column; columns must come in schema order.
        /// </summary>
        public void WriteColumn(DataColumn column)
        {
            if (nextColumn >= fields.Length || fields[nextColumn].Name != column.Field.Name)
            {
                throw new ArgumentException($"Column '{column.Field.Name}' is not the next column of the schema.", nameof(column));
            }
            nextColumn++;
            Array values = ParquetTypes.ToStorage(column);
            using (var columnWriter = rowGroupWriter.NextColumn())
            {
                ParquetTypes.Invoke(nameof(ParquetTypes.WriteTyped), values.GetType().GetElementType(), columnWriter, values);
            }
        }

        public void Dispose()
        {
            rowGroupWriter.Close();
            rowGroupWriter.Dispose();
        }
    }

    public class ParquetReader : IDisposable
    {
        private readonly ParquetFileReader fileReader;

        public ParquetReader(Stream input, ParquetOptions parquetOptions = null, bool leaveStreamOpen = true)
        {
            fileReader = new ParquetFileReader(input, leaveStreamOpen);
            Schema = new Schema(ReadFields(fileReader.FileMetaData));
        }

        public Schema Schema { get; }

        public int RowGroupCount => fileReader.FileMetaData.NumRowGroups;

        public ParquetRowGroupReader OpenRowGroupReader(int index)
        {
            return new ParquetRowGroupReader(fileReader.RowGroup(index), Schema.GetDataFields());
        }

        public void Dispose()
        {
            fileReader.Dispose();
        }

        private static IEnumerable<Field> ReadFields(FileMetaData metaData)
        {
            var schema = metaData.Schema;
            var keyValues = metaData.KeyValueMetadata ?? new Dictionary<string, string>();
            for (int i = 0; i < schema.NumColumns; i++)
            {
                var descriptor = schema.Column(i);
                string name = schema.ColumnRoot(i).Name;
                Type elementType = descriptor.GetSystemTypes(LogicalTypeFactory.Default, null).Item2;
                bool isArray = descriptor.MaxRepetitionLevel > 0;
                if (isArray && elementType.IsArray && elementType != typeof(byte[]))
                {
                    elementType = elementType.GetElementType();
                }

                Type underlying = Nullable.GetUnderlyingType(elementType) ?? elementType;
                if (keyValues.TryGetValue(ParquetTypes.MetadataKey(name), out string typeName) && Type.GetType(typeName) is Type stored)
                {
                    underlying = stored;
                }
                else if (underlying == typeof(DateTime))
                {
                    // Timestamps read back as DateTimeOffset, as in Parquet.Net 3.x.
                    underlying = typeof(DateTimeOffset);
                }

                bool hasNulls = !elementType.IsValueType || Nullable.GetUnderlyingType(elementType) != null;
                Type fieldType = hasNulls && underlying.IsValueType ? typeof(Nullable<>).MakeGenericType(underlying) : underlying;
                if (isArray)
                {
                    fieldType = typeof(IEnumerable<>).MakeGenericType(fieldType);
                }
                yield return new DataField(name, fieldType);
            }
        }
    }

    public class ParquetRowGroupReader : IDisposable
    {
        private readonly RowGroupReader rowGroupReader;
        private readonly DataField[] fields;

        internal ParquetRowGroupReader(RowGroupReader rowGroupReader, DataField[] fields)
        {
            this.rowGroupReader = rowGroupReader;
            this.fields = fields;
        }

        public long RowCount => rowGroupReader.MetaData.NumRows;

        public DataColumn ReadColumn(DataField field)
        {
            int index = Array.FindIndex(fields, f => f.Name == field.Name);
            if (index < 0)
            {
                throw new ArgumentException($"Field '{field.Name}' is not in the schema.", nameof(field));
            }
            using (var columnReader = rowGroupReader.Column(index))
            {
                Type storageType = ParquetTypes.StorageType(field);
                var values = (Array)ParquetTypes.Invoke(nameof(ParquetTypes.ReadTyped), storageType, columnReader, RowCount);
                return ParquetTypes.FromStorage(field, values);
            }
        }

        public void Dispose()
        {
            rowGroupReader.Dispose();
        }
    }

    /// <summary>
    /// Maps 3.x fields and columns to the types ParquetSharp stores: DateTimeOffset is kept as a
    /// UTC timestamp (DateTime), decimal with 29 digits of which 9 are after the point, a list column
    /// as one array per row.
    /// </summary>
    internal static class ParquetTypes
    {
        private const string MetadataPrefix = "parquet.clrtype.";

        public static string MetadataKey(string fieldName) => MetadataPrefix + fieldName;

        public static Column ToColumn(DataField field)
        {
            // Every decimal column here gets the fixed precision 29 and scale 9. Parquet.Net 3.x
            // writes a plain decimal DataField with its defaults of precision 38 and scale 18.
            LogicalType logicalType = field.ClrType == typeof(decimal) ? LogicalType.Decimal(29, 9) : null;
            return new Column(StorageType(field), field.Name, logicalType);
        }

        /// <summary>
        /// The type of one row's value as ParquetSharp writes it: the element type, or an array of it
        /// for a list column.
        /// </summary>
        public static Type StorageType(DataField field)
        {
            Type element = StorageElementType(field);
            return field.IsArray ? element.MakeArrayType() : element;
        }

        private static Type StorageElementType(DataField field)
        {
            Type clr = field.ClrType == typeof(DateTimeOffset) ? typeof(DateTime) : field.ClrType;
            return field.HasNulls && clr.IsValueType ? typeof(Nullable<>).MakeGenericType(clr) : clr;
        }

        public static Array ToStorage(DataColumn column)
        {
            Type element = StorageElementType(column.Field);
            if (!column.Field.IsArray)
            {
                var values = Array.CreateInstance(element, column.Data.Length);
                for (int i = 0; i < values.Length; i++)
                {
                    values.SetValue(ToStorageValue(column.Data.GetValue(i)), i);
                }
                return values;
            }

            // Rows start where the repetition level is 0.
            var levels = column.RepetitionLevels ?? Enumerable.Repeat(0, column.Data.Length).ToArray();
            var rows = new List<Array>();
            var current = new List<object>();
            for (int i = 0; i < column.Data.Length; i++)
            {
                if (levels[i] == 0 && i > 0)
                {
                    rows.Add(ToArray(element, current));
                    current.Clear();
                }
                current.Add(ToStorageValue(column.Data.GetValue(i)));
            }
            if (column.Data.Length > 0)
            {
                rows.Add(ToArray(element, current));
            }
            var result = Array.CreateInstance(element.MakeArrayType(), rows.Count);
            for (int i = 0; i < rows.Count; i++)
            {
                result.SetValue(rows[i], i);
            }
            return result;
        }

        public static DataColumn FromStorage(DataField field, Array values)
        {
            Type element = field.ClrNullableIfHasNullsType;
            if (!field.IsArray)
            {
                var data = Array.CreateInstance(element, values.Length);
                for (int i = 0; i < values.Length; i++)
                {
                    data.SetValue(FromStorageValue(field, values.GetValue(i)), i);
                }
                return new DataColumn(field, data);
            }

            // A row with no values (an empty or missing list) is one null at level 0.
            var flat = new List<object>();
            var levels = new List<int>();
            foreach (Array row in values)
            {
                if (row == null || row.Length == 0)
                {
                    flat.Add(null);
                    levels.Add(0);
                    continue;
                }
                for (int i = 0; i < row.Length; i++)
                {
                    flat.Add(FromStorageValue(field, row.GetValue(i)));
                    levels.Add(i == 0 ? 0 : 1);
                }
            }
            return new DataColumn(field, ToArray(element, flat), levels.ToArray());
        }

        public static void WriteTyped<T>(ColumnWriter columnWriter, Array values)
        {
            using (var writer = columnWriter.LogicalWriter<T>())
            {
                writer.WriteBatch((T[])values);
            }
        }

        public static Array ReadTyped<T>(ColumnReader columnReader, long rowCount)
        {
            using (var reader = columnReader.LogicalReader<T>())
            {
                return reader.ReadAll(checked((int)rowCount));
            }
        }

        public static object Invoke(string method, Type typeArgument, params object[] arguments)
        {
            try
            {
                return typeof(ParquetTypes).GetMethod(method, BindingFlags.Public | BindingFlags.Static)
                    .MakeGenericMethod(typeArgument)
                    .Invoke(null, arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw e.InnerException;
            }
        }

        private static object ToStorageValue(object value)
        {
            return value is DateTimeOffset offset ? DateTime.SpecifyKind(offset.UtcDateTime, DateTimeKind.Utc) : value;
        }

        private static object FromStorageValue(DataField field, object value)
        {
            if (value is DateTime dateTime && field.ClrType == typeof(DateTimeOffset))
            {
                return new DateTimeOffset(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc));
            }
            return value;
        }

        private static Array ToArray(Type element, IList<object> items)
        {
            var array = Array.CreateInstance(element, items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                array.SetValue(items[i], i);
            }
            return array;
        }
    }
}
