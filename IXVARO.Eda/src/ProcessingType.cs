/*
 * Kinds of processing run; Eda is value 0 and so the default.
 */
namespace IXVARO.Eda
{
    public enum ProcessingType
    {
        Eda,
        TurboImport,
        DalveVan
    }
}
