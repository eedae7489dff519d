/*
 * Public entry point for folders: every create, lookup by id or name, and listing call goes
 * straight to the repository, with no checks or caching added here.
 */
using System;
using System.Collections.Generic;
using IXVARO.IxvaroInterop.Repositories;

namespace IXVARO.IxvaroInterop.EdFolders
{
	public class EdFolderManager
	{
		private readonly EdFolderRepository _repository;

		internal EdFolderManager(EdFolderRepository repository)
		{
			_repository = repository ?? throw new ArgumentNullException("repository");
		}

		public EdFolder Create(string name)
		{
			return _repository.Create(name);
		}

		public EdFolder Get(int id)
		{
			return _repository.Get(id);
		}

		public EdFolder Get(string name)
		{
			return _repository.Get(name);
		}

		public IEnumerable<EdFolder> GetAll()
		{
			return _repository.GetAll();
		}
	}
}
