/*
 * Container formats a PST wrangling job can produce: PST or ZIP.
 */
namespace Data.Wrangler.API.Enums
{
    public enum PstWranglingOutputTypes
    {
        Pst,
        Zip
    }
}
