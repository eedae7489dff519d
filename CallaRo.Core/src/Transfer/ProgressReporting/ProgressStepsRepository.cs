/*
 * Stores the latest progress for each step, keyed by step name, so a later Upsert with the same
 * name replaces the earlier entry; GetAll returns an array copy holding only the visible steps.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CallaRo.Core.Interfaces.ProgressReporting;
using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Core.Transfer.ProgressReporting
{
	internal sealed class ProgressStepsRepository : IProgressStepsRepository
	{
		private readonly ConcurrentDictionary<string, StepProgress> _currentStepsProgress =
			new ConcurrentDictionary<string, StepProgress>();

		public IReadOnlyCollection<StepProgress> GetAll()
		{
			return _currentStepsProgress.Values.Where(x => x.IsVisible).ToArray();
		}

		public void Upsert(StepProgress stepProgress)
		{
			_currentStepsProgress.AddOrUpdate(stepProgress.Name, stepProgress, (_, __) => stepProgress);
		}
	}
}
