/*
 * Kinds of case folder, with implicit values 0 (Logs) to 9 (ExtractedNativeFiles).
 */
namespace IXVARO.Eda
{
    public enum CaseDirectories
    {
        Logs,
        Sources,
        IndexHome,
        ContentStore,
        Locks,
        UserData,
        EmbeddedMailStores,
        Annotations,
        Production,
        ExtractedNativeFiles
    }
}
