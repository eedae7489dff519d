using System;
using Relativity.Import.V1.Builders.Documents;
using Relativity.Import.V1.Models.Settings;

namespace Relativity.Import.V1.Builders.Rdos
{
	/// <summary>
	/// RDO chain step after overlay mode; both options continue at WithRdo.
	/// </summary>
	public interface IWithFields
	{
		/// <summary>
		/// Maps RDO's load file fields to specified field
		/// </summary>
		/// <param name="nestedBuilderAction">Nested builder to configure fields mapping</param>
		IWithRdo WithFieldsMapped(Action<IWithField> nestedBuilderAction);
		
		/// <summary>
		/// Skips mapping RDO's load file fields
		/// </summary>
		IWithRdo WithoutFieldsMapped();
	}
}
