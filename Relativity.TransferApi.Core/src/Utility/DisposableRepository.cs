/*
 * Collects disposable entities without duplicates and disposes each of them when the repository
 * itself is disposed.
 */
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Utility;
using System;
using System.Collections.Generic;

namespace Relativity.TransferApi.Core.Utility
{
	/// <inheritdoc cref="IRepository{T}"/>
	internal abstract class DisposableRepository<T> : IRepository<T>, IDisposable where T : IDisposable
	{
		private readonly List<T> _entities = new List<T>();
		/// <inheritdoc cref="IRepository{T}.Add(T)"/>
		public void Add(T entity)
		{
			// Duplicates are found with List.Contains, so the entity's Equals decides; adding an
			// entity again does nothing.
			if (_entities.Contains(entity))
			{
				return;
			}

			_entities.Add(entity);
		}

		/// <inheritdoc cref="IRepository{T}.GetAll"/>
		public IEnumerable<T> GetAll()
		{
			// Returns the internal list itself rather than a copy, so entities added later are
			// visible to the caller.
			return _entities;
		}

		public void Dispose()
		{
			foreach (T entity in _entities)
			{
				entity.Dispose();
			}
		}
	}
}
