/*
 * Caches case properties from an IPropsRepository in a dictionary, and writes each change to the
 * repository before updating the cache.
 */
using System;
using System.Collections.Generic;
using VELMELIA.GenUtils.Extensions;
using IXVARO.IxvaroInterop.Repositories;

namespace IXVARO.IxvaroInterop.Configuration
{
	public class CasePropsManager
	{
		private readonly IPropsRepository _repository;
		private IDictionary<string, string> _props;

		internal CasePropsManager(IPropsRepository repository)
		{
			if (repository == null)
				throw new ArgumentNullException(nameof(repository));

			_repository = repository;
		}

		private IDictionary<string, string> Props
		{
			// Loaded on first access and never refreshed afterwards, so repository changes made
			// outside Upsert are not seen.
			get { return _props ?? (_props = _repository.GetAllProps().ToDictionary()); }
		}

		public bool Contains(string name)
		{
			return Props.ContainsKey(name);
		}

		public string GetValue(string name)
		{
			if (!Contains(name))
			{
				// A missing name yields an empty string, which callers cannot tell apart from a
				// property stored as empty.
				return string.Empty;
			}

			return Props[name];
		}

		public void Upsert(string name, string value)
		{
			// The repository is written first, so a repository that throws leaves the cache
			// unchanged.
			_repository.Upsert(name, value);

			if (Contains(name))
			{
				Props[name] = value;
			}
			else
			{
				Props.Add(name, value);
			}
		}

		public string this[string name]
		{
			get { return GetValue(name); }
			set { Upsert(name, value); }
		}
	}
}
