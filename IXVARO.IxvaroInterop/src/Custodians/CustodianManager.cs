/*
 * Wraps an ICustodianRepository, validating names before creation and turning missing lookups into
 * KeyNotFoundException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IXVARO.IxvaroInterop.Repositories;

namespace IXVARO.IxvaroInterop.Custodians
{
	public class CustodianManager : IEnumerable<Custodian>
	{
		private readonly ICustodianRepository _repository;

		internal CustodianManager(ICustodianRepository repository)
		{
			_repository = repository ?? throw new ArgumentNullException(nameof(repository));
		}

		private IList<Custodian> Custodians
		{
			// Each access queries the repository again, so enumeration and GetAllCustodians
			// reflect current data without caching.
			get { return _repository.GetAllCustodians(); }
		}

		public IEnumerator<Custodian> GetEnumerator()
		{
			return Custodians.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public Custodian Create(string custodianName, string description = "")
		{
			ValidateCustodianName(custodianName);
			return _repository.Create(custodianName, description);
		}

		public IList<Custodian> GetAllCustodians()
		{
			return Custodians;
		}

		/// <summary>
		/// Both lookups rely on the repository returning null for an unknown id or name, which is
		/// then turned into an exception.
		/// </summary>
		internal Custodian GetCustodian(int id)
		{
			var cust = _repository.Get(id);

			if (cust == null)
				throw new KeyNotFoundException("Could not find specified custodian");

			return cust;
		}

		internal Custodian GetCustodian(string name)
		{
			var cust = _repository.Get(name);

			if (cust == null)
				throw new KeyNotFoundException("Could not find specified custodian");

			return cust;
		}

		/// <summary>
		/// Rejects null, blank, over-255-character names and names with leading or trailing
		/// whitespace; for example, " Smith" fails while "A B" passes.
		/// </summary>
		private void ValidateCustodianName(string custodianName)
		{
			if (string.IsNullOrWhiteSpace(custodianName))
				throw new InvalidNameException("The custodian name provided is invalid.");

			if (custodianName.Length > 255)
				throw new InvalidNameException("Custodian name cannot be longer than 255 characters");

			// Reached only for non-blank strings, so index 0 and Length - 1 are always valid.
			if (char.IsWhiteSpace(custodianName, 0) || char.IsWhiteSpace(custodianName, custodianName.Length - 1))
				throw new InvalidNameException("The custodian name provided is invalid.");
		}
	}
}
