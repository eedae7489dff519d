/*
 * Classifies items as Edoc, Email or Communication; Edoc is the zero default.
 */
namespace IXVARO.Dps
{
    public enum DpsItemSuperTypes
    {
        Edoc = 0,
        Email = 1,
        Communication = 2
    }
}
