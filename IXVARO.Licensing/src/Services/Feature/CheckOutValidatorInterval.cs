using System;
using System.Linq;
using IXVARO.Licensing.Core.Features;

namespace IXVARO.Licensing.Services.Feature
{
	internal class CheckOutValidatorInterval : ICheckOutValidatorInterval
	{
		private readonly IFeatureList FeatureList;

		public CheckOutValidatorInterval(IFeatureList featureList)
		{
			FeatureList = featureList;
		}

		/// <summary>
		/// Revalidation comes at 80% of the shortest feature lifetime, so a check runs before any
		/// checkout lapses; with no features it is 15 seconds.
		/// </summary>
		public TimeSpan GetValidationInterval()
		{
			var list = FeatureList.GetAllFeatures();

			if(!list.Any()) {
				return TimeSpan.FromSeconds(15);
			}

			var millisecons = list.Min(m => m.LifetimeMinutes).TotalMilliseconds;
			// For a shortest lifetime of 10 minutes: 600000 ms × 0.8 = 480000 ms, or 8 minutes.
			var interval = millisecons * 0.8;

			return TimeSpan.FromMilliseconds(interval);
		}
	}
}
