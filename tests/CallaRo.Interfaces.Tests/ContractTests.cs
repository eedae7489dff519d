using System;
using CallaRo.Interfaces.Exceptions;
using CallaRo.Interfaces.Options;
using CallaRo.Interfaces.Options.Policies;
using CallaRo.Interfaces.Paths;
using CallaRo.Interfaces.ProgressReporting;
using CallaRo.Interfaces.ProgressReporting.JobStates;
using Xunit;

namespace CallaRo.Interfaces.Tests
{
	/// <summary>
	/// Pins the public contracts of paths, option defaults and job-state texts. A change to any of
	/// them fails here first.
	/// </summary>
	public class ContractTests
	{
		[Fact]
		public void PathsAcceptWellFormedValuesAndRejectOthers()
		{
			Assert.Equal(@"\\files\T001\a.txt", new FilePath(@"\\files\T001\a.txt").ToString());
			Assert.Equal("relative/dir", new DirectoryPath("relative/dir").ToString());
			Assert.Throws<InvalidPathException>(() => new DirectoryPath(string.Empty));
			Assert.Throws<InvalidPathException>(() => new FilePath(null));

			// A bare host is accepted. Only the constructor not throwing is checked.
			new FileshareHost(@"\\files");
			// A host followed by a share path is refused, and so is \\server, even though both
			// begin with two backslashes.
			Assert.Throws<InvalidPathException>(() => new FileshareHost(@"\\files\share"));
			Assert.Throws<InvalidPathException>(() => new FileshareHost(@"\\server"));
		}

		[Fact]
		public void OptionsStartWithNoRetryNoOverwriteAndNoExclusion()
		{
			var upload = new UploadDirectoryOptions();
			Assert.Equal(TransferRetryPolicyType.NoRetry, upload.TransferRetryPolicyDefinition.PolicyType);
			Assert.False(upload.OverwritePolicy);
			Assert.IsType<NoFileExclusionPolicy>(upload.ExclusionPolicy);
			// The policy is awaited with .Result. The no-exclusion policy answers false even for a
			// reference built with a null second argument.
			Assert.False(upload.ExclusionPolicy.ShouldExcludeAsync(new FileReference("a", null)).Result);
			// The default scales with the machine. With 8 processors it is 8 * 8 = 64.
			Assert.Equal((uint)(Environment.ProcessorCount * 8), upload.MaxHttpConnections);

			var linear = TransferRetryPolicyDefinition.LinearPolicy(TimeSpan.FromSeconds(2), 5);
			Assert.Equal(TransferRetryPolicyType.Linear, linear.PolicyType);
			Assert.Equal(5, linear.MaxAttempts);
		}

		[Fact]
		public void JobStatesReadTheirStatusFromTheResources()
		{
			// With every count at zero, the job still reads as in progress.
			var statistics = new TransferJobStatistics(Guid.NewGuid(), DateTime.UtcNow, TimeSpan.Zero, 0, 0, 0, 0, 0, 0);
			Assert.Equal("In Progress", statistics.JobState.Status);
			Assert.Equal("Succeeded", new TransferJobCompleted().Status);
			Assert.Equal("Failed", new TransferJobFailed().Status);
			Assert.Contains("job not found", new TransferJobDoesNotExistException(Guid.Empty).Message);
			// 101 is the first value refused, so 100 is the highest allowed.
			Assert.Throws<ArgumentOutOfRangeException>(() => new StepProgress(Guid.Empty, "s", 101, TransferStepState.InProgress, StepType.Transfer));
		}
	}
}
