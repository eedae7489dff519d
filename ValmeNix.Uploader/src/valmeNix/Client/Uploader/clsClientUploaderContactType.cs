/*
 * Defines the uploader's contact types, with UNDEFINED as the zero default.
 */
#nullable disable
namespace valmeNix.Client.Uploader
{
    public enum clsClientUploaderContactType
    {
        /// <summary>Undefined</summary>
        UNDEFINED = 0,
        /// <summary>e-mail</summary>
        EMAIL = 1,
        /// <summary>telephone</summary>
        TELEPHONE = 2,
    }
}
