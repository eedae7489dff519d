/*
 * Exercises a fluent workflow pipeline in which a data source, optional processing steps and a
 * writer are chained by Workflow.WithDataSource (or its batch and multi-source forms), ProcessWith
 * and WriteTo, then run by Execute. The stub Reader, Doubler, PageSplitter and Writer record their
 * Initialize and Complete calls, so the tests can check that the pipeline initializes each part
 * before use and completes it at the end. The failure tests show that an exception from a
 * processor or from a writer's Complete comes out of the awaited Execute. The last two tests check
 * the typing rules that Document applies when fields are set and read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELMELIA.Communicator;
using VELMELIA.Communicator.Functional;
using Xunit;

namespace VELMELIA.Communicator.Tests
{
    /// <summary>
    /// A record, so two keys with the same Value are equal; it serves as the identifier of each
    /// Document&lt;DocKey&gt;.
    /// </summary>
    public sealed record DocKey(string Value) : IDocumentIdentifier;

    public class WorkflowTests
    {
        private static readonly FieldId Title = new("Title");
        private static readonly FieldId Pages = new("Pages");
        private static readonly FieldId Sent = new("Sent");
        /// <summary>
        /// Sent is a nullable DateTime that Reader never sets; only Doubler fills it, which lets
        /// the tests see whether a document passed through processing.
        /// </summary>
        private static readonly FieldDefinition[] Fields =
        {
            new(Title, typeof(string)), new(Pages, typeof(int)), new(Sent, typeof(DateTime?))
        };

        /// <summary>
        /// Yields count documents keyed prefix followed by 1 to count, each with Title set to
        /// "&lt;prefix&gt; title i" and Pages set to i; the public flags let tests confirm that
        /// Initialize and Complete were called.
        /// </summary>
        private sealed class Reader : IDataReader<Document<DocKey>>, IRequireInitialization, IRequireCompletion
        {
            private readonly string prefix;
            private readonly int count;
            public Reader(string prefix, int count) { this.prefix = prefix; this.count = count; }
            public bool Initialized, Completed;
            public Task Initialize() { Initialized = true; return Task.CompletedTask; }
            public Task Complete() { Completed = true; return Task.CompletedTask; }

            public async IAsyncEnumerable<Document<DocKey>> ReadAll()
            {
                for (int i = 1; i <= count; i++)
                {
                    // Yielding makes each item arrive asynchronously, so the pipeline is tested
                    // against a source that does not finish synchronously.
                    await Task.Yield();
                    var document = new Document<DocKey>(new DocKey($"{prefix}{i}"), Fields);
                    document.SetValue(Title, $"{prefix} title {i}");
                    document.SetValue(Pages, i);
                    yield return document;
                }
            }
        }

        /// <summary>Doubles the page count into a new document.</summary>
        private sealed class Doubler : IDataProcessor<Document<DocKey>, Document<DocKey>>, IRequireInitialization
        {
            /// <summary>
            /// A counter rather than a flag, so the test can check that Initialize ran exactly once
            /// even though processing uses two threads.
            /// </summary>
            public int Initialized;
            public Task Initialize() { Initialized++; return Task.CompletedTask; }

            public Task<Document<DocKey>> Process(Document<DocKey> input)
            {
                // Builds a new document with the same identifier and field definitions instead of
                // changing the input; for A3, Pages 3 becomes 6 and Title is copied unchanged.
                var output = new Document<DocKey>(input.Identifier, input.Fields);
                output.SetValue(Title, input.GetValue<string>(Title));
                output.SetValue(Pages, input.GetValue<int>(Pages) * 2);
                output.SetValue<DateTime?>(Sent, new DateTime(2024, 1, 2));
                return Task.FromResult(output);
            }
        }

        /// <summary>Gives one output per page.</summary>
        private sealed class PageSplitter : IDataProcessorMany<Document<DocKey>, string>
        {
            /// <summary>
            /// Yields one "&lt;key&gt;/&lt;page&gt;" string per page, so X2 with Pages 2 gives X2/1
            /// and X2/2, and a document with zero pages gives nothing.
            /// </summary>
            public async IAsyncEnumerable<string> Process(Document<DocKey> input)
            {
                for (int page = 1; page <= input.GetInt32(Pages); page++)
                {
                    await Task.Yield();
                    yield return $"{input.Identifier.Value}/{page}";
                }
            }
        }

        private sealed class Writer<T> : IDataWriter<T>, IRequireInitialization, IRequireCompletion
        {
            /// <summary>
            /// A concurrent queue, because the tests run writers under options that allow more than
            /// one call at a time.
            /// </summary>
            public readonly ConcurrentQueue<T> Written = new();
            public bool Initialized;
            /// <summary>
            /// A TaskCompletionSource so a test can await completion or check that it never
            /// happened; TrySetResult does not throw if Complete is called twice.
            /// </summary>
            public readonly TaskCompletionSource<bool> Completed = new();
            public Task Initialize() { Initialized = true; return Task.CompletedTask; }
            /// <summary>
            /// Fails the write, and with it the execution, if Write arrives before Initialize.
            /// </summary>
            public Task Write(T input) { Assert.True(Initialized); Written.Enqueue(input); return Task.CompletedTask; }
            public Task Complete() { Completed.TrySetResult(true); return Task.CompletedTask; }
        }

        [Fact]
        public async Task WithDataSource_processes_and_writes_every_document()
        {
            var reader = new Reader("A", 3);
            var doubler = new Doubler();
            var writer = new Writer<Document<DocKey>>();
            bool done = false;

            // The reader feeds the doubler on up to two threads, and the doubler feeds a writer
            // limited to a single thread; the callback passed to Execute sets done.
            await Workflow.WithDataSource(reader, CancellationToken.None)
                .ProcessWith(doubler, WorkflowOptions.WithThreadLimit(2))
                .WriteTo(writer, WorkflowOptions.Single)
                .Execute(() => { done = true; return Task.CompletedTask; });

            Assert.True(done);
            Assert.True(reader.Initialized && reader.Completed);
            Assert.Equal(1, doubler.Initialized);
            // The output is sorted before the checks, because processing on two threads can
            // reorder documents: A1 to A3 with pages 1, 2 and 3 come back doubled to 2, 4 and 6.
            await writer.Completed.Task;
            var written = writer.Written.OrderBy(d => d.Identifier.Value).ToList();
            Assert.Equal(new[] { "A1", "A2", "A3" }, written.Select(d => d.Identifier.Value));
            Assert.Equal(new[] { 2, 4, 6 }, written.Select(d => d.GetInt32(Pages)));
            Assert.Equal("A title 3", written[2].GetString(Title));
            Assert.Equal(new DateTime(2024, 1, 2), written[0].GetFieldValue<DateTime?>(Sent));
            // The IDocument indexer must give the same value as GetString for the same field.
            Assert.Equal("A title 1", ((IDocument)written[0])[Title]);
        }

        [Fact]
        public async Task Batch_and_multiple_source_forms_feed_the_same_pipeline()
        {
            var batches = new Writer<Document<DocKey>[]>();
            // A batch size of 2 over five documents gives batches of 2, 2 and 1. They are compared
            // unsorted, so the batches must reach the single-threaded writer in source order.
            await Workflow.WithBatchDataSource(new Reader("B", 5), 2, CancellationToken.None)
                .WriteTo(batches, WorkflowOptions.Single)
                .Execute();
            Assert.Equal(new[] { 2, 2, 1 }, batches.Written.Select(b => b.Length));
            Assert.Equal(new[] { "B1", "B2", "B3", "B4", "B5" }, batches.Written.SelectMany(b => b).Select(d => d.Identifier.Value));

            var pages = new Writer<string>();
            var first = new Reader("X", 2);
            var second = new Reader("Y", 1);
            // Two sources merge into one stream: X has documents with 1 and 2 pages and Y one with
            // 1 page, so four strings come out, sorted because the sources can interleave.
            await Workflow.WithMultipleDataSources(new[] { first, second }, CancellationToken.None)
                .ProcessWith(new PageSplitter())
                .WriteTo(pages, WorkflowOptions.Unlimited)
                .Execute();
            // Each source is completed separately, not just the stream that merges them.
            Assert.True(first.Completed && second.Completed);
            Assert.Equal(new[] { "X1/1", "X2/1", "X2/2", "Y1/1" }, pages.Written.OrderBy(p => p));
        }

        private sealed class Failing : IDataProcessor<Document<DocKey>, Document<DocKey>>
        {
            /// <summary>
            /// Throws for every input, so the first document, F1, already fails the run.
            /// </summary>
            public Task<Document<DocKey>> Process(Document<DocKey> input) => throw new InvalidOperationException("bad document " + input.Identifier.Value);
        }

        [Fact]
        public async Task A_failing_processor_fails_the_execution()
        {
            var writer = new Writer<Document<DocKey>>();
            var execution = Workflow.WithDataSource(new Reader("F", 2), CancellationToken.None)
                .ProcessWith(new Failing())
                .WriteTo(writer, WorkflowOptions.Single)
                .Execute();

            // Record.ExceptionAsync captures the exception instead of rethrowing it. ToString
            // includes inner exceptions, so the message check holds whether or not the failure is
            // wrapped.
            var error = await Record.ExceptionAsync(() => execution);
            Assert.NotNull(error);
            Assert.Contains("bad document F1", error.ToString());
            // After a processing failure nothing reaches the writer and its Complete is not
            // called.
            Assert.Empty(writer.Written);
            Assert.False(writer.Completed.Task.IsCompleted);
        }

        private sealed class FailingCompletion : IDataWriter<Document<DocKey>>, IRequireCompletion
        {
            public Task Write(Document<DocKey> input) => Task.CompletedTask;
            /// <summary>
            /// The delay makes the failure come only after the single write has finished, so it
            /// arises during completion, not during writing.
            /// </summary>
            public async Task Complete() { await Task.Delay(50); throw new InvalidOperationException("flush failed"); }
        }

        [Fact]
        public async Task A_writer_completion_that_fails_fails_the_execution()
        {
            var execution = Workflow.WithDataSource(new Reader("W", 1), CancellationToken.None)
                .WriteTo(new FailingCompletion(), WorkflowOptions.Single)
                .Execute();

            var error = await Record.ExceptionAsync(() => execution);
            // IsType checks the exact type, so the completion exception must surface itself, not
            // inside an aggregate.
            Assert.Equal("flush failed", Assert.IsType<InvalidOperationException>(error).Message);
        }

        [Fact]
        public void Documents_keep_to_their_field_definitions()
        {
            // Setting a field that is not defined, a value of the wrong type, or null for an int
            // field all throw, and so does reading an int field that was never set.
            var document = new Document(Fields);

            Assert.Throws<InvalidOperationException>(() => document.SetValue(new FieldId("Other"), "x"));
            Assert.Throws<InvalidOperationException>(() => document.SetValue(Pages, "seven"));
            Assert.Throws<InvalidOperationException>(() => document.SetValue(Pages, typeof(int), null));
            // A never-set value field reads as null, which its type can't hold.
            Assert.Throws<InvalidOperationException>(() => document.GetValue(Pages));
            document.SetValue<DateTime?>(Sent, null);
            Assert.Null(document.GetValue(Sent));

            // A string field takes numbers as text and gives them back typed.
            document.SetValue(Title, 42);
            Assert.Equal("42", document.GetValue(Title));
            Assert.Equal(42, document.GetValue<int>(Title));
            // Text that does not parse gives the default.
            document.SetValue(Title, "abc");
            Assert.Equal(0, document.GetValue<int>(Title));
            // An unset string field reads as an empty string through GetValueAsString, not as
            // null.
            Assert.Equal(string.Empty, new Document(Fields).GetValueAsString(Title));

            var list = new Document(new[] { new FieldDefinition(Title, typeof(IEnumerable<string>)) });
            list.SetValue<IEnumerable<string>>(Title, new[] { "a", "b" });
            // Sequence values are joined with a semicolon in their string form.
            Assert.Equal("a;b", list.GetValueAsString(Title));
        }

        [Fact]
        public void A_sequence_field_takes_an_array_written_as_its_own_type()
        {
            // The non-generic call infers string[] as the value type, and the field still takes it
            // because the array is an IEnumerable<string>.
            var list = new Document(new[] { new FieldDefinition(Title, typeof(IEnumerable<string>)) });
            list.SetValue(Title, new[] { "a", "b" });
            Assert.Equal("a;b", list.GetValueAsString(Title));
        }
    }
}
