using System;
using System.IO;
using Relativity.Logging;

namespace RelativityLogging.Example
{
	/// <summary>
	/// A caller of the logging contract: sets its logger as Log.Logger, logs with caller marks
	/// and compares logger options with their clones.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			return Run(Console.Out);
		}

		public static int Run(TextWriter output)
		{
			// Read before Log.Logger is assigned, so this reports whatever logger the library
			// starts with.
			output.WriteLine("default logger: " + Log.Logger.GetType().Name + ", enabled " + Log.Logger.IsEnabled);

			var options = new LoggerOptions { Application = "Example", System = "Logging", SubSystem = "Demo" };
			options.AddSinkParameter("path", "example.log");
			Log.Logger = new TextLog(output, options);
			output.WriteLine("logger set: " + Log.Logger.GetType().Name + " for " + Log.Logger.Application + "/" + Log.Logger.System + "/" + Log.Logger.SubSystem);

			// ForContext returns a new TextLog that adds SourceContext=Program to each of its
			// lines; Log.Logger itself gets no such property.
			var logger = Log.Logger.ForContext(typeof(Program));
			logger.Mark().LogInformation("Processed {Count} documents in {Folder}", 3, "inbox");
			// Job=42 shows only on lines written inside this block; the Debug line below is
			// written after it is popped.
			using (logger.LogContextPushProperty("Job", 42))
			{
				logger.Mark().LogWarning(new InvalidOperationException("disk almost full"), "Slow write");
			}

			logger.LogDebug("Done");

			var clone = options.Clone();
			var comparer = new LoggerOptionsComparer();
			output.WriteLine("clone equals original: " + comparer.Equals(options, clone));
			// Only the clone changes, so options keeps SubSystem "Demo".
			clone.SubSystem = "Other";
			output.WriteLine("after changing the clone's SubSystem: " + comparer.Equals(options, clone));
			return 0;
		}
	}
}
