using CallaRo.Azure.Interfaces;
using CallaRo.Azure.Interfaces.Transfer.Tapi.ProgressAdapters;

namespace CallaRo.Azure.Transfer.Tapi.ProgressAdapters
{
	internal sealed class TapiProgressObservableFactory : ITapiProgressObservableFactory
	{
		/// <summary>
		/// The DTO adapter has no fields, so one instance is shared by every observable this
		/// factory creates.
		/// </summary>
		private readonly ITapiProgressToDtoAdapter _progressToDtoAdapter = new TapiProgressToDtoAdapter();

		public ITapiProgressObservable Create(IJobUpdateAdapter jobUpdateAdapter)
		{
			return new TapiProgressObservable(_progressToDtoAdapter, jobUpdateAdapter);
		}
	}
}
