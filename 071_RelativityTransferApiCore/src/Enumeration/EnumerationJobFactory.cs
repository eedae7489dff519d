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
	/// The subjects are created once per factory and shared by every job it creates, so subscribers
	/// to one job also see events from the others.
	/// </summary>
	internal class EnumerationJobFactory : IEnumerationJobFactory
	{
		private readonly ISubject<EnumerationStatistic> _enumerationSubject;
		private readonly ISubject<IDirectory> _emptyDirectoriesSubject;
		private readonly IEnumerationFactory _enumerationFactory;
		private readonly ITimeProvider _timeProvider;
		private readonly ISubject<IBucketsProvider> _bucketsSubject;
		private readonly ILogger _logger;

		public EnumerationJobFactory(IEnumerationFactory enumerationFactory, ITimeProvider timeProvider, ILogger logger)
		{
			_enumerationFactory = enumerationFactory;
			_timeProvider = timeProvider;
			_logger = logger;
			_enumerationSubject = new Subject<EnumerationStatistic>();
			_emptyDirectoriesSubject = new Subject<IDirectory>();
			_bucketsSubject = new Subject<IBucketsProvider>();
		}

		public IEnumerationJob Create(EnumerationRequest enumerationRequest)
		{
			var enumerationStatisticAdapter = new EnumerationStatisticsAdapter();
			// The same subjects act as observers for the enumeration pipeline and as observables
			// for the job.
			IEnumerationOrchestrator enumerationOrchestrator = _enumerationFactory.Create(enumerationRequest, _enumerationSubject, _emptyDirectoriesSubject, _bucketsSubject);

			return new EnumerationJob(enumerationRequest, enumerationStatisticAdapter, enumerationOrchestrator, _enumerationSubject, _emptyDirectoriesSubject, _bucketsSubject, _timeProvider, _logger);
		}
	}
}
