using System;
using System.Collections.Generic;
using System.Linq;

using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;

using Data.Wrangler.API.Interfaces.MessageFilters;

namespace Data.Wrangler.API.MessageFilters
{
    /// <summary>
    /// Filters by name. Additive filters pass a message that any filter passes; otherwise every
    /// filter must pass it. An empty collection passes every message.
    /// </summary>
    public class MessageFilterCollection : IMessageFilterCollection
    {
        /// <summary>
        /// Keys ignore case, so "Date" and "date" cannot both be added.
        /// </summary>
        private readonly Dictionary<string, IMessageFilter> _filters = new Dictionary<string, IMessageFilter>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns a copy, so a list already returned does not change when filters are added or
        /// removed later.
        /// </summary>
        public ICollection<string> FilterNames => _filters.Keys.ToList();

        public bool HasFilters => _filters.Any();

        public bool AddAFilter(IMessageFilter filter)
        {
            // A null filter, a null name or a name already present returns false and leaves the
            // stored filter in place.
            if (filter == null || filter.Name == null || _filters.ContainsKey(filter.Name))
            {
                return false;
            }

            _filters.Add(filter.Name, filter);
            return true;
        }

        public bool ApplyFilters(MapiMessage message, bool filtersAreAdditive)
        {
            return Apply(f => f.ApplyFilter(message), filtersAreAdditive);
        }

        public bool ApplyFilters(MessageInfo message, bool filtersAreAdditive)
        {
            return Apply(f => f.ApplyFilter(message), filtersAreAdditive);
        }

        public ICollection<IMessageFilter> GetAllFilters()
        {
            return _filters.Values.ToList();
        }

        public IMessageFilter GetFilter(string filterName)
        {
            // The lookup ignores case, as the keys do.
            return filterName != null && _filters.TryGetValue(filterName, out var filter) ? filter : null;
        }

        public bool RemoveAFilter(string filterName)
        {
            return filterName != null && _filters.Remove(filterName);
        }

        private bool Apply(Func<IMessageFilter, bool> apply, bool filtersAreAdditive)
        {
            if (!HasFilters)
            {
                return true;
            }

            // Any and All stop at the first filter that decides the outcome, so later filters may
            // never run for that message.
            return filtersAreAdditive ? _filters.Values.Any(apply) : _filters.Values.All(apply);
        }
    }
}
