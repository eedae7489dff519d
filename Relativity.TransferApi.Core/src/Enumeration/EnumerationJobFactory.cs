/*
 * Builds one enumeration job per request. A fresh statistics adapter and three Rx subjects
 * (statistics, empty directories and size buckets) connect the request's pipeline to the job.
 */
using Relativity.TransferApi.Core.Enumeration.Adapters;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Utility;

using Serilog;

namespace Relativity.TransferApi.Core.Enumeration
{
	using Relativity.DataTransfer.Nodes;

	using System.Reactive.Subjects;

	/// <summary>
	/// The subjects are created for each job, so subscribers to one job see only that job's events.
	/// </summary>
	internal class EnumerationJobFactory : IEnumerationJobFactory
	{
		private readonly IEnumerationFactory _enumerationFactory;
		private readonly ITimeProvider _timeProvider;
		private readonly ILogger _logger;

		public EnumerationJobFactory(IEnumerationFactory enumerationFactory, ITimeProvider timeProvider, ILogger logger)
		{
			_enumerationFactory = enumerationFactory;
			_timeProvider = timeProvider;
			_logger = logger;
		}

		public IEnumerationJob Create(EnumerationRequest enumerationRequest)
		{
			var enumerationStatisticAdapter = new EnumerationStatisticsAdapter();
			var enumerationSubject = new Subject<EnumerationStatistic>();
			var emptyDirectoriesSubject = new Subject<IDirectory>();
			var bucketsSubject = new Subject<IBucketsProvider>();
			// Each subject goes to the pipeline as an observer and to the job as an observable, so
			// values pushed by the decorators reach whoever subscribes to the job. Subjects keep
			// no history, so subscribers must attach before enumeration runs.
			IEnumerationOrchestrator enumerationOrchestrator = _enumerationFactory.Create(enumerationRequest, enumerationSubject, emptyDirectoriesSubject, bucketsSubject);

			return new EnumerationJob(enumerationRequest, enumerationStatisticAdapter, enumerationOrchestrator, enumerationSubject, emptyDirectoriesSubject, bucketsSubject, _timeProvider, _logger);
		}
	}
}
