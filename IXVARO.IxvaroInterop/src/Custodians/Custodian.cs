/*
 * Holds a custodian's id, name and description; equality and hashing use only the name, compared
 * case-insensitively in the invariant culture.
 */
using System;
namespace IXVARO.IxvaroInterop.Custodians
{
	public class Custodian
	{
		public Custodian()
		{
		}

		public Custodian(int id, string name, string description)
		{
			ID = id;
			Name = name;
			Description = description;
		}

		public string Description { get; set; }

		public int ID { get; set; }

		public string Name { get; set; }

		public override bool Equals(Object obj)
		{
			// Two custodians with different ids are equal when their names differ only in case.
			return obj != null && obj is Custodian && Equals((Custodian) obj);
		}

		public override int GetHashCode()
		{
			return StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name);
		}

		public override string ToString()
		{
			return $"[{ID}: {Name}]";
		}

		private bool Equals(Custodian obj)
		{
			return string.Compare(Name, obj.Name, StringComparison.InvariantCultureIgnoreCase) == 0;
		}
	}
}
