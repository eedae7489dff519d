/*
 * Reads every field definition in the case and adds new ones.
 */
using System.Collections.Generic;
using IXVARO.IxvaroInterop.Fields;

namespace IXVARO.IxvaroInterop.Repositories
{
	public interface IFieldRepository
	{
		IList<FieldDefinition> GetAllFields();

		void Create(FieldDefinition definition);
	}
}
