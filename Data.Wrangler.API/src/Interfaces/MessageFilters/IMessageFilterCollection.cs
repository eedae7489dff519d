/*
 * Declares a collection of message filters that can be added, looked up and removed by name. It
 * applies them either to a full Aspose MAPI message or to a PST MessageInfo summary entry.
 */
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;

using System.Collections.Generic;

namespace Data.Wrangler.API.Interfaces.MessageFilters
{
    public interface IMessageFilterCollection
    {
        ICollection<string> FilterNames { get; }
        bool HasFilters { get; }

        bool AddAFilter(IMessageFilter filter);

        bool ApplyFilters(MapiMessage message, bool filtersAreAdditive);

        /// <summary>
        /// This overload takes the PST MessageInfo summary instead of a full MapiMessage.
        /// </summary>
        bool ApplyFilters(MessageInfo message, bool filtersAreAdditive);

        ICollection<IMessageFilter> GetAllFilters();

        IMessageFilter GetFilter(string filterName);

        bool RemoveAFilter(string filterName);
    }
}
