/*
 * Common result base that collects errors in an ErrorCollection and warnings in a list. Both are
 * created in the constructor, so they are never null. AnyErrors defers to the collection, and
 * AnyWarnings is true once any warning is added. Callers add errors and warnings as they work,
 * then call SetSuccessBasedOnErrors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.Wrangler.API.DataObjects;

namespace Data.Wrangler.API.Results
{
	public abstract class BaseResult
	{
		protected BaseResult()
		{
			Errors = new ErrorCollection();
			Warnings = new List<string>();
		}


		public bool AnyErrors => Errors.AnyErrors;


		public bool AnyWarnings => Warnings.Any();


		public TimeSpan ElapsedTime { get; set; }


		public ErrorCollection Errors { get; }


		public bool Success { get; set; }


		public IList<string> Warnings { get; }


		public void AddError(ErrorData error)
		{
			Errors.AddError(error);
		}


		public void AddErrors(IList<ErrorData> errors)
		{
			foreach (ErrorData err in errors)
			{
				AddError(err);
			}
		}


		public void AddWarning(string warning)
		{
			Warnings.Add(warning);
		}


		public void AddWarnings(IEnumerable<string> warnings)
		{
			foreach (string s in warnings)
			{
				AddWarning(s);
			}
		}


		/// <summary>
		/// Overwrites any Success value set earlier; warnings never make this false.
		/// </summary>
		public void SetSuccessBasedOnErrors()
		{
			Success = !Errors.GetErrors().Any();
		}
	}
}
