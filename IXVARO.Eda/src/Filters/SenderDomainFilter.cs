/*
 * Filters case inventory by sender e-mail domain. AddFilterDefinition registers a lower-cased
 * domain with the case's filter model, and GetPagedQuery turns a definition into a paged fetch by
 * that domain.
 */
using IXVARO.EdaData.Filtering;
using System.Collections.Generic;
using IXVARO.EdaData.Inventory;

namespace IXVARO.Eda.Filters
{
	public sealed class SenderDomainFilter : Filter
	{
		internal SenderDomainFilter( Models.IEdaCase edaCase )
			: base( edaCase, "E-Mail Domain", "E-Mail Domain" ) { }


		public override string FilterName
		{
			get { return "SenderDomainFilter"; }
		}

		public void AddFilterDefinition(string domain)
		{
			// A null domain throws on the lower-casing.
			var filterDefinition = new FilterDefinition()
			{
				FilterType = FilterName,
				Value = domain.ToLowerInvariant(),
				ValueID = -1,
				IncludeItems = null
			};

			EdaCase.FiltersModel.AddDefinition(filterDefinition);
		}

		protected override System.Func<int, int, ICollection<InventoryItem>> GetPagedQuery( FilterDefinition filterDefinition )
		{
			// p and n pass through unchanged together with the stored lower-cased value.
			return (p, n) => EdaCase.InventoryItemModel.GetPagedFilterableInventoryItemsByEmailDomain( p, n, filterDefinition.Value );
		}
	}
}
