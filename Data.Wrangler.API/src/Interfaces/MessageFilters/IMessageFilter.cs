/*
 * A filter test that can be applied to a message in either of two Aspose.Email forms: a
 * MapiMessage or a MessageInfo.
 */
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;

namespace Data.Wrangler.API.Interfaces.MessageFilters
{
    public interface IMessageFilter
    {
        #region Public Properties

        string Name { get; }

        #endregion Public Properties

        #region Public Methods

        bool ApplyFilter(MapiMessage message);

        bool ApplyFilter(MessageInfo message);

        #endregion Public Methods
    }
}
