/*
 * Gives names to MAPI attachment-method values. ApiUtilities.GetAttachMethod casts the raw short
 * straight to this enum.
 */
namespace Data.Wrangler.API.Enums
{
    internal enum AttachMethod
    {
        #region Public Fields

        AttachByReference = 2,
        AttachByReferenceOnly = 4,
        AttachByReferenceResolve = 3,
        AttachByValue = 1,
        AttachEmbeddedMessage = 5,
        AttachOle = 6,
        NoAttachment = 0

        #endregion Public Fields
    }
}
