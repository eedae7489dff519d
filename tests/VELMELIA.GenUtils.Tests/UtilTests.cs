using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using VELMELIA.GenUtils.Resources;
using VELMELIA.GenUtils.Util;
using Xunit;

namespace GenUtils.Tests
{
    public class UtilTests
    {
        [Fact]
        public void UtilityFactoryWrappersWorkOnTheFileSystemAndProcesses()
        {
            IUtilityFactory factory = new UtilityFactory();
            var path = factory.CreatePathClass();
            var dir = path.Combine(path.GetTempPath(), Path.GetRandomFileName());
            var directory = factory.CreateDirectoryClass();
            directory.CreateDirectory(dir);
            Assert.True(directory.Exists(dir));

            var file = factory.CreateFileClass();
            var target = path.Combine(dir, "a.txt");
            file.WriteAllLinesAsync(target, new[] { "one", "two" }).Wait();
            Assert.Equal(new[] { "one", "two" }, file.ReadAllLinesAsync(target).Result.ToArray());
            file.Move(target, target + ".moved");
            Assert.False(file.Exists(target));
            // WriteAllLinesAsync ends every line, the last one too, with Environment.NewLine.
            Assert.Equal("one" + Environment.NewLine + "two" + Environment.NewLine, file.ReadAllText(target + ".moved"));
            // A bare name without a directory part returns false.
            Assert.False(file.Create("bare-name.txt"));

            directory.DeleteRecursive(dir);
            Assert.False(directory.Exists(dir));

            var process = factory.CreateProcess();
            // An absolute /bin/echo path, so this part needs a system that has it.
            process.SetFileAndArgs("/bin/echo", "hello");
            process.UseSettingsForWindowlessProcess();
            // Output redirection has to be set before Start, or there is nothing to read.
            process.RedirectStandardOutputs();
            Assert.True(process.Start());
            Assert.Equal("hello", process.GetStandardOutput().Trim());
            Assert.Equal(0, process.WaitForProcessExit());

            var fired = new ManualResetEventSlim();
            var timer = factory.CreateTimer(() => { fired.Set(); return -1; }, 1);
            // The wait is bounded so a timer that never fires fails the test instead of hanging
            // it.
            Assert.True(fired.Wait(5000));
            // the callback's -1 stops the timer; ending it here would race the callback's own rescheduling
            GC.KeepAlive(timer);
        }

        [Fact]
        public void RetryableRetriesWhileTheRuleAllowsThenRethrows()
        {
            int calls = 0;
            // Calls 1 and 2 throw and call 3 returns; a rule of fewer than 3 attempts allows
            // exactly the two retries needed.
            var result = Retryable.Execute(() => { if (++calls < 3) throw new IOException("busy"); return calls; },
                RetryWhen.AttemptCountIsLessThan(3), WaitFor.Milliseconds(1));
            Assert.Equal(3, result);

            calls = 0;
            var logged = new ConcurrentBag<string>();
            // Every call throws: 3 attempts, then the last exception is rethrown, with one log
            // entry per retry, so 2 entries.
            var ex = Assert.Throws<IOException>(() => Retryable.Execute(() => { calls++; throw new IOException("down"); },
                RetryWhen.AttemptCountIsLessThan(3), WaitFor.Milliseconds(1), logged.Add));
            Assert.Equal("down", ex.Message);
            Assert.Equal(3, calls);
            Assert.Equal(2, logged.Count);

            Assert.Throws<ArgumentNullException>(() => Retryable.Execute((Action)null));
            // Attempt 2 with a step of 100 must land in 200..299.
            var linear = WaitFor.RandomLinear(100)(2, null);
            Assert.InRange(linear, 200, 299);
        }

        [Fact]
        public void BackgroundProcessorHandlesMessagesInOrderAndReportsHandlerErrors()
        {
            var handled = new ConcurrentQueue<int>();
            var errors = new ConcurrentQueue<string>();
            var processor = new UtilityFactory().CreateBackgroundMessageProcessor<int>(
                m => { if (m == 2) throw new InvalidOperationException("bad two"); handled.Enqueue(m); }, 50, errors.Enqueue);
            foreach (var m in new[] { 1, 2, 3 }) processor.AddMessage(m);
            Assert.True(processor.WaitUntilProcessingDone(10));
            Assert.Equal(new[] { 1, 3 }, handled.ToArray());
            Assert.Contains(errors, e => e.Contains("bad two"));
            processor.StopProcessing();
        }

        [Fact]
        public void WaitingOnAStoppedBackgroundProcessorReturnsAtOnce()
        {
            // Stopping before any message is added must leave both waits returning true at once.
            var processor = new UtilityFactory().CreateBackgroundMessageProcessor<int>(m => { }, 50);
            processor.StopProcessing();
            Assert.True(processor.WaitUntilProcessingDone(10));
            Assert.True(processor.WaitUntilProcessingDoneAsync(10).Result);
        }

        [Fact]
        public void ResourcesFindTheEmbeddedFilesOfAFolderByExtension()
        {
            // Embedded resource names use dots for folders, so the folder is given in dotted form;
            // ShortName drops folder and extension.
            var found = Resources.FromThisAssembly().InDirectory("GenUtils.Tests.Data").WithExtension("sql").ToList();
            Assert.Equal(new[] { "CreateTables", "Upgrade" }, found.Select(r => r.ShortName).OrderBy(n => n));
            Assert.Equal("SELECT 1;", found.Single(r => r.ShortName == "CreateTables").GetString().Trim());
            Assert.Empty(Resources.FromThisAssembly().InDirectory("GenUtils.Tests.Data").WithExtension("xml"));
            // Matches by file name regardless of folder.
            Assert.Single(Resources.FromThisAssembly().WithFileName("Upgrade.sql"));
        }
    }
}
