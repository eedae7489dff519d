/*
 * A file identification result that holds both a normal id and a raw id.
 */
namespace OILink
{
    public interface IOILinkFileIdResult
    {
        int NormalId
        {
            get;
        }

        int RawId
        {
            get;
        }
    }
}
