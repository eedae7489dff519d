/*
 * Holds a review's sampling confidence interval and level; both are nullable and settable only
 * inside this assembly.
 */
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Models.ReviewProjects
{
	public class SampleConfigurationInfo
	{
		public ConfidenceIntervals? ConfidenceInterval { get; internal set; }

		public ConfidenceLevels? ConfidenceLevel { get; internal set; }
	}
}
