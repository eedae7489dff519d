/*
 * Contract for a cancel flag. The long-running wrangler operations take one as an optional
 * parameter, and Reset clears it.
 */
namespace Data.Wrangler.API.Interfaces.Common
{
    public interface ICancelToken
    {
        #region Public Properties

        bool RequestCancel { get; set; }

        #endregion Public Properties

        #region Public Methods

        void Reset();

        #endregion Public Methods
    }
}
