/*
 * Holds a cancel-request flag that callers set and operations read; Reset clears it so the token
 * can be used again.
 */
using Data.Wrangler.API.Interfaces.Common;

namespace Data.Wrangler.API.Common
{
    public class CancelToken : ICancelToken
    {
        public bool RequestCancel { get; set; } = false;

        public void Reset()
        {
            RequestCancel = false;
        }
    }
}
