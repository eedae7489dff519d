/*
 * Writes an array of Documents to a stream as a single Parquet row group, with one column per
 * exported field. For each field, a converter is looked up by the field's source type. Each
 * document's value is converted and stored in a typed array, and Snappy compression is used.
 * Converters whose Parquet type is an IEnumerable<T> other than byte[] produce list columns. For
 * these, values are flattened and paired with repetition levels: 0 starts a row and 1 continues
 * it. An empty list is written as one null entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Parquet;
using Parquet.Data;
using Field = Parquet.Data.Field;

namespace VELMELIA.Communicator.Parquet
{
    public class CommunicatorParquetWriter
    {
        /// <summary>
        /// Holds only the id and type of each definition, and the order of this array is the column
        /// order in the file.
        /// </summary>
        private readonly (FieldId FieldId, Type Type)[] fieldToExport;
        private readonly CommunicatorParquetWriterOptions options;

        public CommunicatorParquetWriter(
            IEnumerable<FieldDefinition> fieldToExport,
            CommunicatorParquetWriterOptions? options = null)
        {
            this.fieldToExport = fieldToExport.Select(f => (f.FieldId, f.Type)).ToArray();
            // An empty field set is rejected when the writer is constructed.
            if (this.fieldToExport.Length == 0)
            {
                throw new ArgumentException(
                    "fieldToExport must include at aleast one field",
                    nameof(fieldToExport));
            }
            this.options = options ?? CommunicatorParquetWriterOptions.Default;
        }


        public void Write(Stream stream, Document[] documents)
        {
            if (documents == null)
            {
                throw new ArgumentNullException(nameof(documents));
            }
            // An empty array returns early, so nothing at all is written to the stream, not even a
            // schema.
            if (documents.Length == 0)
            {
                return;
            }
            DataColumn[] columns = new DataColumn[this.fieldToExport.Length];
            for (int i = 0; i < fieldToExport.Length; i++)
            {
                var (fieldId, type) = fieldToExport[i];
                // The converter is chosen by source type alone. An exact source-type match wins
                // over one that the type is merely assignable to.
                ParquetConverter? converter = options.GetSourceConverter(type);

                if (converter == null)
                {
                    throw new InvalidOperationException(

                        $"A {nameof(ParquetConverter)} for the source type {type.FullName} " +
                                "does not exist. Please ensure a converter for this type has been " +
                                "added to " +
                        $"{nameof(CommunicatorParquetWriterOptions)}." +
                                $"{nameof(options.Converters)}");
                }
                // Every column is built in memory before the Parquet writer is opened.
                columns[i] = GetDataColumn(fieldId, documents, converter);
            }

            // The schema is taken from the built columns rather than from the converters, because
            // list columns of value types may have had their field replaced with a nullable item
            // type.
            Field[] fields = columns.Select(d => d.Field).ToArray();


            using ParquetWriter writer = new ParquetWriter(new Schema(fields), stream, null, false)
            {
                CompressionMethod = CompressionMethod.Snappy
            };

            using ParquetRowGroupWriter groupWriter = writer.CreateRowGroup();
            foreach (DataColumn column in columns)
            {
                // All columns go into one row group, and each column holds one entry per document,
                // or per list item for list columns.
                groupWriter.WriteColumn(column);
            }
        }

        private DataColumn GetDataColumn(
            FieldId fieldId,
            Document[] documents,
            ParquetConverter converter)
        {
            ParquetConverterTypeMap converterMap = ParquetUtils.GetConverterTypeMap(converter);
            // The column name is the field id's Value, and the reader maps the column back to a
            // FieldId from this name.
            DataField field = new DataField(fieldId.Value, converterMap.ParquetType);

            ParquetConverterDelegate convert = ParquetUtils.GetConvertTo(converter);
            Array values = Array.CreateInstance(converterMap.ParquetType, documents.Length);

            // Checks if the type is an "enumerable" but not byte[]
            Type? enumerableType = converterMap.ParquetType.GetEnumerableType();
            // Converters that return byte[] take the scalar path, so each byte array is stored as
            // one value rather than as a list of bytes.
            if (!converterMap.ParquetType.IsByteArray() && enumerableType != null)
            {
                return GetEnumerableDataColumn(
                    field,
                    fieldId,
                    documents,
                    convert,
                    enumerableType);
            }
            for (int i = 0; i < documents.Length; i++)
            {
                var document = documents[i];

                // convert from source type to parquet type
                values.SetValue(convert(document.GetValue(fieldId)), i);
            }

            return new DataColumn(field, values);
        }

        private DataColumn GetEnumerableDataColumn(
            DataField field,
            FieldId fieldId,
            Document[] documents,
            ParquetConverterDelegate converter,
            Type enumerableType)
        {
            // Items of a value type are held as nullable, so the null of an empty list stays a
            // null rather than becoming a default item.
            if (enumerableType.IsValueType && Nullable.GetUnderlyingType(enumerableType) == null)
            {
                // Example: an int item type becomes int?, and the field becomes IEnumerable<int?>,
                // so the null placeholder below can be stored.
                enumerableType = typeof(Nullable<>).MakeGenericType(enumerableType);
                field = new DataField(field.Name, typeof(IEnumerable<>).MakeGenericType(enumerableType));
            }
            Array values = Array.CreateInstance(enumerableType, 0);
            List<int> repetitions = new List<int>();

            // Tracks the next free slot in values across all documents, because the flat array is
            // shared by every row.
            int valueCounter = 0;
            // Example: documents holding [1,2], [] and [3] give values [1,2,null,3] with
            // repetitions [0,1,0,0]. CommunicatorParquetReader.GetDocValues turns these back into
            // the same three rows.
            foreach (Document document in documents)
            {
                Array converted = (Array)converter(document.GetValue(fieldId));
                // An empty list still takes one slot, for its null placeholder.
                int newSize = converted.Length == 0 ?
                    1 + values.Length :
                    converted.Length + values.Length;
                Array newArray = Array.CreateInstance(enumerableType, newSize);
                values.CopyTo(newArray, 0);

                if (converted.Length == 0)
                {
                    // important!!!!
                    // We must add a null element for the repetition to add up correctly
                    newArray.SetValue(null, valueCounter);
                    repetitions.Add(0);
                    ++valueCounter;
                }
                else
                {
                    int count = 0;
                    foreach (object item in converted)
                    {
                        newArray.SetValue(item, valueCounter);
                        // The first item of each row gets level 0 and every later item gets 1, so
                        // a row can be found by its level-0 entry.
                        repetitions.Add(count);
                        count = 1;
                        ++valueCounter;
                    }
                }

                values = newArray;
            }

            return new DataColumn(field, values, repetitions.ToArray());
        }
    }
}
