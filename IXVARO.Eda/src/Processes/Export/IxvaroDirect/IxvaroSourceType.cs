/*
 * Source kinds numbered 0 to 3, passed to CreateSource when creating a source.
 */
namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    public enum IxvaroSourceType
    {
        EdocFolder = 0,
        OutlookMailStore = 1,
        LotusMailstore = 2,
        FileCollection = 3
    }
}
