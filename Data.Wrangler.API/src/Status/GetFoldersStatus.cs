/*
 * Holds folder-enumeration details per Guid; AddDetails inserts a new id or replaces that id's
 * existing entry.
 */
using System;
using System.Collections.Generic;

namespace Data.Wrangler.API.Status
{
	public class GetFoldersStatus
	{

		public GetFoldersStatus()
		{
			Details = new Dictionary<Guid, GetFoldersDetails>();
		}


		public IDictionary<Guid, GetFoldersDetails> Details { get; }


		public void AddDetails(Guid id, GetFoldersDetails details)
		{
			if (!Details.ContainsKey(id))
			{
				Details.Add(id, details);
				return;
			}

			Details[id] = details;
		}
	}
}
