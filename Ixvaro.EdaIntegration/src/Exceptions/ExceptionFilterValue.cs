/*
 * Read-only contract view of a data-layer filter value: its id, description and exception count
 * are copied once in the internal constructor.
 */
using EdaIntegrationContract.Exceptions;

namespace Ixvaro.EdaIntegration.Exceptions {
	public class ExceptionFilterValue : IExceptionFilterValue {
		internal ExceptionFilterValue(IXVARO.EdaData.Exceptions.ExceptionFilterValue value) {
			this.Id = value.FilterValueId;
			this.Description = value.FilterValueDescription;
			this.ExceptionCount = value.FilterValueCount;
		}

		public string Description { get; }
		public int ExceptionCount { get; }
		public int Id { get; }
	}
}
