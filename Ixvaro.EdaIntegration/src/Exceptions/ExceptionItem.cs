/*
 * Contract-side view of one exception record, built from either a UnifiedException or a data-layer
 * ExceptionItem and convertible back to the data-layer model by ToModel; public properties can't
 * be set from outside the class.
 */
using System;

using EdaIntegrationContract.Exceptions;

namespace Ixvaro.EdaIntegration.Exceptions {
	public class ExceptionItem : IExceptionItem {
		/// <summary>
		/// Fields are copied one to one; Type comes from AnalysisExceptionType and Activity is
		/// already a string.
		/// </summary>
		internal ExceptionItem(UnifiedException unifiedException) {
			this.Id = unifiedException.Id;
			this.Activity = unifiedException.Activity;
			this.Type = unifiedException.AnalysisExceptionType;
			this.FileReference = unifiedException.FileReference;
			this.Message = unifiedException.Message;
			this.Detail = unifiedException.Detail;
			this.Created = unifiedException.Created;
			this.DocumentId = unifiedException.DocumentId;
			this.SourceId = unifiedException.SourceId;
			this.ProcSessId = unifiedException.ProcSessId;
		}

		internal ExceptionItem(IXVARO.EdaData.Exceptions.ExceptionItem exc) {
			this.Id = exc.Id;
			// Activity is kept as the enum member's name, which ToModel parses back into
			// IXVARO.EdaData.Activities.
			this.Activity = exc.Activity.ToString();
			this.Type = ExceptionTypeExtensions.FromEdaExceptionType(exc.ExceptionType);
			this.FileReference = exc.FileRef;
			this.Message = exc.Message;
			this.Detail = exc.Detail;
			this.Created = exc.Created;
			// The data layer's InventoryId becomes DocumentId here and is written back to
			// InventoryId in ToModel.
			this.DocumentId = exc.InventoryId;
			this.SourceId = exc.SourceId;
			this.ProcSessId = exc.ProcSessId;
		}

		public DateTime Created { get; private set; }
		public string Detail { get; private set; }
		public int? DocumentId { get; private set; }
		public string FileReference { get; private set; }
		public int Id { get; private set; }
		public string Message { get; private set; }
		public ExceptionType Type { get; private set; }
		internal int? SourceId { get; set; }
		internal string Activity { get; set; }
		internal int ProcSessId { get; set; }

		/// <summary>
		/// Builds a new data-layer item from the ids, Activity and Type only; Message, Detail,
		/// FileReference and Created are not set on it.
		/// </summary>
		internal IXVARO.EdaData.Exceptions.ExceptionItem ToModel() {
			return new IXVARO.EdaData.Exceptions.ExceptionItem {
				InventoryId = this.DocumentId,
				Id = Id,
				Activity = VELMELIA.GenUtils.Extensions.EnumExtensions.ToEnum<IXVARO.EdaData.Activities>(Activity),
				ExceptionType = ExceptionTypeExtensions.ToEdaExceptionType(Type),
				SourceId = SourceId,
				ProcSessId = ProcSessId
			};
		}
	}
}
