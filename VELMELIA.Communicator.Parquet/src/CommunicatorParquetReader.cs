/*
 * Reads a Parquet stream back into Document objects, one per row, for a fixed set of field
 * definitions. Read walks every row group. For each group it grows one shared Document array by
 * that group's row count, then writes each column into the new slots. Each column's value goes
 * through a converter from the options, picked by the field's declared source type and the
 * column's Parquet type. List columns are first split into one array per row using their
 * repetition levels, which reverses how CommunicatorParquetWriter packs lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELMELIA.Communicator;
using Parquet;
using Parquet.Data;

using Field = Parquet.Data.Field;

namespace VELMELIA.Communicator.Parquet
{
    public class CommunicatorParquetReader
    {
        /// <summary>
        /// Each column is matched to one of these definitions by name, and each new Document is
        /// built from the whole set.
        /// </summary>
        private readonly FieldDefinition[] fieldsToRead;
        private readonly CommunicatorParquetWriterOptions options;

        public CommunicatorParquetReader(
            IEnumerable<FieldDefinition> fieldsToRead,
            CommunicatorParquetWriterOptions? options = null)
        {
            this.fieldsToRead = fieldsToRead.ToArray();
            // An empty set is rejected here rather than at read time.
            if (this.fieldsToRead.Length == 0)
            {
                throw new ArgumentException(
                    "fieldsToRead must include at aleast one field",
                    nameof(fieldsToRead));
            }
            // Without options, the shared Default instance is used, so converters added to
            // Default.Converters apply here too.
            this.options = options ?? CommunicatorParquetWriterOptions.Default;
        }

        public Document[] Read(Stream stream)
        {
            using ParquetReader reader = new ParquetReader(stream, null, true);

            DataField[] dataFields = reader.Schema.GetDataFields();
            // Starts empty and is grown once per row group, so rows from later groups are appended
            // after earlier ones.
            Document[] documents = new Document[0];
            for (int i = 0; i < reader.RowGroupCount; i++)
            {
                using ParquetRowGroupReader groupReader = reader.OpenRowGroupReader(i);
                // Every data field in the file's schema is read, so each column name must have a
                // matching entry in fieldsToRead or the First lookup below throws.
                DataColumn[] columns = dataFields.Select(groupReader.ReadColumn).ToArray();

                ReadDocumentsFromDataColumns(ref documents, columns, dataFields);
            }

            return documents;
        }

        private int GetDocumentCount(DataColumn column)
        {
            // A list column with repetition levels has one level-0 entry per row. Any other column
            // has exactly one value per row.
            if (column.Field.IsArray)
            {
                if (column.HasRepetitions)
                {
                    return column.RepetitionLevels.Count(d => d == 0);
                }
            }
            return column.Data.Length;
        }

        private int GetDocumentCount(DataColumn[] columns)
        {
            // False sorts before true, so a non-list column is preferred for the row count. A list
            // column is used only when every column is a list.
            DataColumn? column = columns.OrderBy(f => f.Field.IsArray).FirstOrDefault();
            return GetDocumentCount(column);
        }

        /// <summary>
        /// Splits a list column's flat values into one array per document, cutting where the
        /// repetition level returns to 0. Each array holds the item type that the column's
        /// converter takes, so a list of int? gives int?[] and a list of int gives int[].
        /// </summary>
        private Array GetDocValues(Type itemType, DataColumn column)
        {
            int documentCount = GetDocumentCount(column);

            Array values = Array.CreateInstance(itemType.MakeArrayType(), documentCount);

            int repetitionIndex = 0;
            // Example: levels [0,1,0,0] with data [1,2,null,3] gives 3 rows. Row 0 takes 1 and 2
            // until the level returns to 0. Row 1 meets the null and becomes an empty array. Row 2
            // takes 3 and stops at the end of the data.
            for (int i = 0; i < documentCount; i++)
            {
                int repetition = column.RepetitionLevels[repetitionIndex];
                if (repetition != 0)
                    throw new InvalidOperationException("First element of a repetition level should be 0");

                Array arrayValue = Array.CreateInstance(
                    itemType,
                    0);

                do
                {
                    // A null value is the placeholder the writer stores for an empty list, so it
                    // ends the row with no items added.
                    object? value = column.Data.GetValue(repetitionIndex);
                    if (value == null)
                    {
                        ++repetitionIndex;
                        break;
                    }

                    int index = arrayValue.Length;
                    // The array grows by one slot per item through a copy, because the item count
                    // of a row is not known ahead of time.
                    Resize(ref arrayValue, arrayValue.Length + 1);
                    arrayValue.SetValue(value, index);
                    ++repetitionIndex;
                    // Stops at the end of the column, because there is no following level to read.
                    if (repetitionIndex >= column.RepetitionLevels.Length)
                    {
                        break;
                    }

                    repetition = column.RepetitionLevels[repetitionIndex];

                } while (repetition > 0);

                values.SetValue(arrayValue, i);
            }

            return values;
        }

        private void InitializeDocumentArray(ref Document[] documents, int newSize)
        {
            int currentLength = documents.Length;
            // Only the slots added for this row group get new Documents, and the ones from earlier
            // groups are kept.
            Array.Resize(ref documents, newSize);
            for (int i = currentLength; i < newSize; i++)
            {
                documents[i] = new Document(fieldsToRead);
            }
        }

        private void ReadDocumentsFromDataColumns(
            ref Document[] documents,
            DataColumn[] columns,
            DataField[] dataFields)
        {
            int currentSize = documents.Length;
            // The row count of this group is added to the current size, and currentSize is the
            // offset where this group's rows begin.
            InitializeDocumentArray(ref documents, currentSize + GetDocumentCount(columns));

            foreach (DataColumn column in columns)
            {
                FieldId fieldId = new FieldId(column.Field.Name);
                Type sourceType = fieldsToRead.First(f => f.FieldId == new FieldId(column.Field.Name)).Type;
                // A column that allows nulls is looked up by its nullable CLR type, so int columns
                // with nulls match int? converters. A list column falls back to its plain type,
                // since the writer holds value-type items as nullable for its empty lists.
                Type parquetType = column.Field.ClrNullableIfHasNullsType ?? column.Field.ClrType;
                // First tries the nullable-aware Parquet type. For list columns it then retries
                // with the plain CLR type wrapped as IEnumerable<>.
                ParquetConverter converter = (options.GetConvertBackConverter(sourceType, parquetType, column.Field.IsArray)
                    ?? (column.Field.IsArray ? options.GetConvertBackConverter(sourceType, column.Field.ClrType, true) : null))!;
                ParquetConverterDelegate convertBack = ParquetUtils.GetConvertBack(converter);

                if (column.Field.IsArray)
                {
                    // The element type of the converter's Parquet type decides the item type of
                    // each row's array, so the array matches what convertBack accepts.
                    Array docValues = GetDocValues(ParquetUtils.GetConverterTypeMap(converter).ParquetType.GetEnumerableType()!, column);
                    for (int i = 0; i < docValues.Length; i++)
                    {
                        documents[currentSize + i].SetValue(fieldId, sourceType, convertBack(docValues.GetValue(i)!)!);
                    }
                }
                else
                {
                    for (int i = 0; i < column.Data.Length; i++)
                    {
                        documents[currentSize + i].SetValue(fieldId, sourceType, convertBack(column.Data.GetValue(i)!)!);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new array of the same element type and copies the old items to its front. Slots
        /// past the old length keep their default value.
        /// </summary>
        private void Resize(ref Array array, int newSize)
        {
            Array newArray = Array.CreateInstance(array.GetType().GetElementType()!, newSize);
            array.CopyTo(newArray, 0);
            array = newArray;
        }
    }
}
