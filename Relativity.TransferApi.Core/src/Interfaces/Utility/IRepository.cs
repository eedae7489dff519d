using System.Collections.Generic;

namespace Relativity.TransferApi.Core.Interfaces.Utility
{
	/// <summary>
	/// Adding and reading back only; there is no removal.
	/// </summary>
	internal interface IRepository<T>
	{
		void Add(T entity);

		IEnumerable<T> GetAll();
	}
}
