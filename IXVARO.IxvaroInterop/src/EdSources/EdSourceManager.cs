/*
 * Finds or creates sources through the repository and answers every other query by filtering the
 * full source list in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.IxvaroInterop.EdSessions;
using IXVARO.IxvaroInterop.Repositories;

namespace IXVARO.IxvaroInterop.EdSources
{
	public class EdSourceManager
	{
		private readonly EdSourceRepository _repository;

		/// <summary>
		/// Calls GetAll on every access, so each query reads the repository afresh and nothing is
		/// cached.
		/// </summary>
		private IEnumerable<EdSource> Sources => _repository.GetAll();

		public EdSourceManager(EdSourceRepository repository)
		{
			_repository = repository;
		}

		public EdSource FindOrCreate(EdSession session, EdSourceType sourceType, string sourceName, string sourcePath, string sourceFilename = null, string outlookFolderId = null)
		{
			// Adds the current user name and machine name from Environment to the request.
			return _repository.FindOrCreate(session, sourceType, sourceName, sourcePath, sourceFilename, outlookFolderId, Environment.UserName, Environment.MachineName);
		}

		public EdSource Get(int id)
		{
			// Scans all sources in turn and returns null when no id matches.
			return Sources.FirstOrDefault((EdSource e) => e.Id == id);
		}

		public IEnumerable<EdSource> GetAll()
		{
			return Sources;
		}

		public IEnumerable<EdSource> GetSessionSources(EdSession session)
		{
			// The query is deferred: the repository is read when the result is enumerated, and
			// read again on each later enumeration.
			return from e in Sources
				where e.SessionId == session.Id
				select e;
		}
	}
}
