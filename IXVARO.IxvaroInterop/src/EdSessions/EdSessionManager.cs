/*
 * Thin layer over the session repository. Most calls pass straight through, but lookup by id turns
 * a missing session into an exception instead of a null.
 */
using System;
using System.Collections.Generic;
using IXVARO.IxvaroInterop.Repositories;

namespace IXVARO.IxvaroInterop.EdSessions
{
	public class EdSessionManager
	{
		private readonly EdSessionRepository _repository;

		internal EdSessionManager(EdSessionRepository repository)
		{
			_repository = repository ?? throw new ArgumentNullException("repository");
		}

		public EdSession Complete(EdSession session)
		{
			return _repository.Complete(session);
		}

		/// <summary>
		/// creator and workstation default to empty strings here, whereas source creation fills in
		/// the current user and machine names.
		/// </summary>
		public EdSession Create(string title, string directory, string edaCaseName, string edaCaseGuid, string creator = "", string workstation = "")
		{
			return _repository.Create(title, directory, edaCaseName, edaCaseGuid, creator, workstation);
		}

		public EdSession Get(string title, string edaCaseGuid)
		{
			return _repository.Get(title, edaCaseGuid);
		}

		public IEnumerable<EdSession> GetAll()
		{
			return _repository.GetAll();
		}

		public EdSession Update(EdSession session)
		{
			return _repository.Update(session);
		}

		/// <summary>
		/// The other lookups return whatever the repository gives. This one throws
		/// KeyNotFoundException naming the id; for example, asking for id 42 with no matching row
		/// fails.
		/// </summary>
		public EdSession Get(int id)
		{
			EdSession session = _repository.Get(id);
			if (session == null)
			{
				throw new KeyNotFoundException("Could not find an EdSession with ID of " + id.ToString());
			}
			return session;
		}
	}
}
