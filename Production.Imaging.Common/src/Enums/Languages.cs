/*
 * Language choices; English and Spanish take separate bit values, None is zero.
 */
namespace Production.Imaging.Common.Enums
{
    public enum Languages
    {
        None = 0,
        English = 1 << 0,
        Spanish = 1 << 1
    }
}
