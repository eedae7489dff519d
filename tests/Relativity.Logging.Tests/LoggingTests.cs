using System;
using System.IO;
using Relativity.Logging;
using RelativityLogging.Example;
using Xunit;

namespace RelativityLogging.Tests
{
	public class LoggingTests
	{
		[Fact]
		public void Example_sets_the_logger_logs_with_caller_marks_and_compares_cloned_options()
		{
			// Log.Logger is static and shared by every test, so it is reset first. That way the
			// first line of the example always reports a NullLogger.
			Log.Logger = new NullLogger();
			var output = new StringWriter();

			Assert.Equal(0, Program.Run(output));

			// Empty entries are dropped so each logged line lands at a fixed index.
			var lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			Assert.Equal("default logger: NullLogger, enabled False", lines[0]);
			Assert.Equal("logger set: TextLog for Example/Logging/Demo", lines[1]);
			// The line number depends on where the call sits in the example, so only the text
			// around it is compared.
			Assert.StartsWith("[Information] Processed 3 documents in inbox | SourceContext=Program Line=", lines[2]);
			Assert.EndsWith("Caller=Run", lines[2]);
			Assert.Contains("(InvalidOperationException: disk almost full)", lines[3]);
			Assert.EndsWith("Caller=Run Job=42", lines[3]);
			// The Debug entry carries only its source context, so the marks of earlier calls do
			// not carry over to it.
			Assert.Equal("[Debug] Done | SourceContext=Program", lines[4]);
			Assert.Equal("clone equals original: True", lines[5]);
			Assert.Equal("after changing the clone's SubSystem: False", lines[6]);
		}

		[Fact]
		public void Mark_takes_explicit_caller_values_and_the_last_value_of_a_property_wins()
		{
			var output = new StringWriter();
			ILog logger = new TextLog(output, new LoggerOptions());

			// Each Mark replaces the caller and line of the one before, so 9 and "Export" win over
			// 7 and "Import".
			logger.Mark("Import", 7).Mark("Export", 9).LogError("failed");

			Assert.Equal("[Error] failed | Line=9 Caller=Export", output.ToString().Trim());
		}

		[Fact]
		public void Options_comparer_and_null_objects_follow_their_rules()
		{
			var comparer = new LoggerOptionsComparer();
			var options = new LoggerOptions { Application = "A", ConnectionString = "cs" };
			var clone = options.Clone();

			// Two nulls are equal, and a null on either side makes a pair unequal.
			Assert.True(comparer.Equals(null, null));
			Assert.False(comparer.Equals(options, null));
			Assert.False(comparer.Equals(null, options));
			// A clone hashes like its original until a compared property such as ConnectionString
			// changes.
			Assert.Equal(comparer.GetHashCode(options), comparer.GetHashCode(clone));
			clone.ConnectionString = "other";
			Assert.False(comparer.Equals(options, clone));
			// Options with every property unset still hash, and two such options hash alike.
			Assert.Equal(comparer.GetHashCode(new LoggerOptions()), comparer.GetHashCode(new LoggerOptions()));

			// An empty name is refused with the same exception as a null one.
			Assert.Throws<ArgumentNullException>(() => options.AddSinkParameter("", 1));
			Assert.Throws<ArgumentNullException>(() => options.AddSinkParameter(null, 1));

			var nullLogger = new NullLogger();
			// NullLogger hands back itself from ForContext and Mark, so chained calls on it stay a
			// NullLogger.
			Assert.Same(nullLogger, nullLogger.ForContext<LoggingTests>());
			Assert.Same(nullLogger, nullLogger.Mark());
			using (nullLogger.LogContextPushProperty("p", 1))
			{
				nullLogger.LogFatal(new Exception("x"), "nothing is written");
			}

			Assert.Empty(new NullAdditionalDataGetter().GetAdditionalData());
		}
	}
}
