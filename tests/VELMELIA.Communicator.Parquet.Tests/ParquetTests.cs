/*
 * Round-trips documents through a Parquet writer and reader and checks what comes back. One shared
 * field array describes nine fields covering value, nullable, string, date, boolean and list
 * types. Make fills a document for that schema, CommunicatorParquetWriter serializes an array of
 * documents into a stream, and CommunicatorParquetReader, built from the same field definitions,
 * rebuilds documents from the bytes. Further tests cover refused input, lists of integers that are
 * empty or nullable, and converters registered in options, where the same options object goes to
 * both writer and reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELMELIA.Communicator;
using VELMELIA.Communicator.Parquet;
using Xunit;

namespace VELMELIA.Communicator.Parquet.Tests
{
    public class ParquetTests
    {
        /// <summary>
        /// These keys are shared by Fields, Make and the assertions, so each lookup names a field
        /// that the documents were built with.
        /// </summary>
        private static readonly FieldId Id = new("Id");
        private static readonly FieldId Parent = new("ParentId");
        private static readonly FieldId Title = new("Title");
        private static readonly FieldId Pages = new("Pages");
        private static readonly FieldId Size = new("Size");
        private static readonly FieldId Sent = new("Sent");
        private static readonly FieldId Privileged = new("Privileged");
        private static readonly FieldId Recipients = new("Recipients");
        private static readonly FieldId Scores = new("Scores");

        /// <summary>
        /// The same array goes to the writer, the reader and every Document, so the written schema
        /// and the expected schema match; two of the nine fields are sequences and need their own
        /// comparison below.
        /// </summary>
        private static readonly FieldDefinition[] Fields =
        {
            new(Id, typeof(Guid)),
            new(Parent, typeof(Guid?)),
            new(Title, typeof(string)),
            new(Pages, typeof(int)),
            new(Size, typeof(long?)),
            new(Sent, typeof(DateTime)),
            new(Privileged, typeof(bool)),
            new(Recipients, typeof(IEnumerable<string>)),
            new(Scores, typeof(IEnumerable<double>)),
        };

        /// <summary>
        /// Sets every field in schema order. The explicit generic arguments on the two sequence
        /// calls pass the declared IEnumerable type, matching the field definition, instead of the
        /// inferred array type.
        /// </summary>
        private static Document Make(Guid id, Guid? parent, string title, int pages, long? size, DateTime sent, bool privileged, string[] recipients, double[] scores)
        {
            var document = new Document(Fields);
            document.SetValue(Id, id);
            document.SetValue(Parent, parent);
            document.SetValue(Title, title);
            document.SetValue(Pages, pages);
            document.SetValue(Size, size);
            document.SetValue(Sent, sent);
            document.SetValue(Privileged, privileged);
            document.SetValue<IEnumerable<string>>(Recipients, recipients);
            document.SetValue<IEnumerable<double>>(Scores, scores);
            return document;
        }

        [Fact]
        public void Documents_written_to_a_stream_read_back_equal()
        {
            var parent = Guid.NewGuid();
            // The three rows cover both sides of each nullable field: the first has no parent but
            // a size, the second has a parent but a null title, a null size and an empty recipient
            // list, and the third has every field set.
            var documents = new[]
            {
                Make(Guid.NewGuid(), null, "first", 3, 1024, new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc), true, new[] { "a@x", "b@x" }, new[] { 0.5 }),
                Make(Guid.NewGuid(), parent, null, 0, null, new DateTime(2023, 1, 1, 0, 0, 0, DateTimeKind.Utc), false, new string[0], new[] { 1.0, 2.0, 3.0 }),
                Make(Guid.NewGuid(), parent, "third", 12, 7, new DateTime(2022, 12, 31, 23, 59, 59, DateTimeKind.Utc), false, new[] { "c@x" }, new[] { 4.0 }),
            };

            var stream = new MemoryStream();
            new CommunicatorParquetWriter(Fields).Write(stream, documents);

            // A real Parquet file: "PAR1" at both ends.
            var bytes = stream.ToArray();
            Assert.Equal("PAR1", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
            Assert.Equal("PAR1", System.Text.Encoding.ASCII.GetString(bytes, bytes.Length - 4, 4));

            // ToArray copies the whole buffer whatever the position, and a new stream over that
            // copy starts at zero, so the reader sees the file from its first byte even though
            // writing left the original stream at its end.
            var read = new CommunicatorParquetReader(Fields).Read(new MemoryStream(bytes));

            Assert.Equal(documents.Length, read.Length);
            for (int i = 0; i < documents.Length; i++)
            {
                // Scalar fields compare through object equality; the two sequence fields are left
                // out here because boxed sequences would compare as references, and are checked
                // element by element below through the typed overload.
                foreach (var field in Fields.Where(f => f.FieldId != Recipients && f.FieldId != Scores))
                {
                    Assert.Equal(documents[i].GetValue(field.FieldId), read[i].GetValue(field.FieldId));
                }
                Assert.Equal(documents[i].GetValue<IEnumerable<string>>(Recipients), read[i].GetValue<IEnumerable<string>>(Recipients));
                Assert.Equal(documents[i].GetValue<IEnumerable<double>>(Scores), read[i].GetValue<IEnumerable<double>>(Scores));
            }
            // Equality alone would not catch lost types: the Guid must come back as a Guid, the
            // missing parent must stay null, and Kind must still be Utc, which DateTime equality
            // ignores.
            Assert.IsType<Guid>(read[0].GetValue(Id));
            Assert.Null(read[0].GetValue(Parent));
            Assert.Equal(DateTimeKind.Utc, read[0].GetValue<DateTime>(Sent).Kind);
        }

        [Fact]
        public void Writer_and_reader_reject_what_they_cannot_map()
        {
            // Both constructors refuse an empty field list, and Write refuses a null document
            // array before it touches the stream.
            Assert.Throws<ArgumentException>(() => new CommunicatorParquetWriter(new FieldDefinition[0]));
            Assert.Throws<ArgumentException>(() => new CommunicatorParquetReader(new FieldDefinition[0]));
            Assert.Throws<ArgumentNullException>(() => new CommunicatorParquetWriter(Fields).Write(new MemoryStream(), null));

            // No documents: nothing is written, not even a schema.
            var empty = new MemoryStream();
            new CommunicatorParquetWriter(Fields).Write(empty, new Document[0]);
            Assert.Equal(0, empty.Length);

            // A field type with no converter.
            var uriField = new FieldDefinition(new FieldId("Link"), typeof(Uri));
            var document = new Document(new[] { uriField });
            document.SetValue(uriField.FieldId, new Uri("http://127.0.0.1/"));
            // Uri has no built-in converter, so Write fails while mapping the field, and the
            // message carries the full type name.
            var error = Assert.Throws<InvalidOperationException>(() => new CommunicatorParquetWriter(new[] { uriField }).Write(new MemoryStream(), new[] { document }));
            Assert.Contains("System.Uri", error.Message);

            // A converter must target a type Parquet can store.
            Assert.Throws<ArgumentException>(() => new UriConverter());
        }

        [Fact]
        public void An_empty_list_of_integers_reads_back_empty()
        {
            // The second row holds an empty list; Assert.Empty would throw on null, so this checks
            // that an empty list comes back as an empty sequence and not as a missing value.
            var counts = new FieldDefinition(new FieldId("Counts"), typeof(IEnumerable<int>));
            var full = new Document(new[] { counts });
            full.SetValue<IEnumerable<int>>(counts.FieldId, new[] { 1, 2 });
            var empty = new Document(new[] { counts });
            empty.SetValue<IEnumerable<int>>(counts.FieldId, new int[0]);

            var stream = new MemoryStream();
            new CommunicatorParquetWriter(new[] { counts }).Write(stream, new[] { full, empty });
            var read = new CommunicatorParquetReader(new[] { counts }).Read(new MemoryStream(stream.ToArray()));

            Assert.Equal(new[] { 1, 2 }, read[0].GetValue<IEnumerable<int>>(counts.FieldId));
            Assert.Empty(read[1].GetValue<IEnumerable<int>>(counts.FieldId));
        }

        [Fact]
        public void A_list_of_nullable_integers_reads_back()
        {
            // Nullable element types take a separate path from plain ints; both values are set, so
            // only the element type differs from the test above.
            var counts = new FieldDefinition(new FieldId("Counts"), typeof(IEnumerable<int?>));
            var document = new Document(new[] { counts });
            document.SetValue<IEnumerable<int?>>(counts.FieldId, new int?[] { 4, 5 });

            var stream = new MemoryStream();
            new CommunicatorParquetWriter(new[] { counts }).Write(stream, new[] { document });
            var read = new CommunicatorParquetReader(new[] { counts }).Read(new MemoryStream(stream.ToArray()));

            Assert.Equal(new int?[] { 4, 5 }, Assert.Single(read).GetValue<IEnumerable<int?>>(counts.FieldId));
        }

        /// <summary>
        /// Its target type is Uri itself, which the rejection test expects the base constructor to
        /// refuse, so the two methods are never called.
        /// </summary>
        private sealed class UriConverter : ParquetConverter<Uri, Uri>
        {
            public override Uri ConvertBack(Uri output) => output;
            public override Uri ConvertTo(Uri source) => source;
        }

        /// <summary>
        /// Stores a Uri as its string form and parses it back; for an absolute Uri that text parses
        /// to an equal Uri, which the round-trip test relies on.
        /// </summary>
        private sealed class UriTextConverter : ParquetConverter<Uri, string>
        {
            public override Uri ConvertBack(string output) => new Uri(output);
            public override string ConvertTo(Uri source) => source.ToString();
        }

        [Fact]
        public void Converters_added_to_the_options_are_used_both_ways()
        {
            // One options object carries the converter to both sides; a reader built without it
            // would have no way to turn the stored string back into a Uri.
            var options = new CommunicatorParquetWriterOptions();
            options.Converters.Add(new UriTextConverter());
            var uriField = new FieldDefinition(new FieldId("Link"), typeof(Uri));
            var document = new Document(new[] { uriField });
            document.SetValue(uriField.FieldId, new Uri("http://127.0.0.1/doc/1"));

            var stream = new MemoryStream();
            new CommunicatorParquetWriter(new[] { uriField }, options).Write(stream, new[] { document });
            var read = new CommunicatorParquetReader(new[] { uriField }, options).Read(new MemoryStream(stream.ToArray()));

            // GetValue returns object, and Assert.Equal then compares through Uri equality, so the
            // value must come back as a Uri and not as text.
            Assert.Equal(new Uri("http://127.0.0.1/doc/1"), Assert.Single(read).GetValue(uriField.FieldId));
        }
    }
}
