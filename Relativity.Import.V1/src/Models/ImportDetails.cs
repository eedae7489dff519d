/*
 * Describes an import job's state and audit data. Every property except Errors is fixed at
 * construction.
 */
using System;
using System.Collections.Generic;

using Relativity.Import.V1.Models.Errors;

namespace Relativity.Import.V1.Models
{
	[Serializable]
	public sealed class ImportDetails
	{
		public ImportDetails(ImportState state, string applicationName, int createdBy, DateTime createdOn,
			int lastModifiedBy, DateTime lastModifiedOn)
		{
			State = state;
			ApplicationName = applicationName;
			CreatedBy = createdBy;
			CreatedOn = createdOn;
			LastModifiedBy = lastModifiedBy;
			LastModifiedOn = lastModifiedOn;
		}

		/// <summary>
		/// Completed, Failed and Canceled are the only states that count as finished; every other
		/// state gives false.
		/// </summary>
		public bool IsFinished => State == ImportState.Completed || State == ImportState.Failed ||
			State == ImportState.Canceled;

		public ImportState State { get; }
		public string ApplicationName { get; }
		/// <summary>
		/// The constructor does not set this, so it is null until assigned.
		/// </summary>
		public List<ImportError> Errors { get; set; }
		public int CreatedBy { get; }
		public DateTime CreatedOn { get; }
		public int LastModifiedBy { get; }
		public DateTime LastModifiedOn { get; }
	}
}
