/*
 * Checks, before a job is queued, that activities which need a parameter get one, and throws
 * InvalidOperationException when such an activity gets null.
 */
namespace IXVARO.Eda.Models.Jobs;

using IXVARO.EdaData;
using System;

internal class JobValidator : IJobValidator
{
	public void ValidateForCreation(Activities activity, int? parameter)
	{
		if (this.RequiresParameter(activity))
		{
			if (parameter == null)
			{
				throw new InvalidOperationException($"The activity {activity} requires a parameter.");
			}
		}
	}

	/// <summary>
	/// Four activities need a parameter and the listed others don't. Any Activities value not
	/// listed here throws ArgumentOutOfRangeException, so validating a new member fails until it is
	/// added to one group.
	/// </summary>
	private bool RequiresParameter(Activities activity)
	{
		switch (activity)
		{
			case Activities.PreAnalysis:
			case Activities.ExtractIndex:
			case Activities.ExtractAndIndex:
			case Activities.ExtractMetadata:
				return true;

			case Activities.Import:
			case Activities.EventsSave:
			case Activities.ComputeDistRefSignature:
			case Activities.Dedupe:
			case Activities.Threading:
			case Activities.Collection:
			case Activities.Merge:
			case Activities.UpdateFileNodeCount:
			case Activities.DownloadEndUser:
			case Activities.DownloadSystem:
			case Activities.ProcessIncrementalUpdates:
			case Activities.CompleteReviewPlan:
			case Activities.PruneUnzipWorkspace:
			case Activities.GenerateWebClientResources:
			case Activities.BuildHttpUrl:
			case Activities.AddDocument:
				return false;

			default:
				throw new ArgumentOutOfRangeException(nameof(activity), activity, null);
		}
	}
}
