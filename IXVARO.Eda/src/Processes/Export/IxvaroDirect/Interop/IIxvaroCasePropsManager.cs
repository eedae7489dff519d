/*
 * Named string properties of a case: check existence, read, and insert-or-update.
 */
namespace IXVARO.Eda.Processes.Export.IxvaroDirect.Interop
{
    public interface IIxvaroCasePropsManager
    {
        bool ContainsProperty(string name);
        string GetPropertyValue(string name);
        void UpsertProperty(string name, string value);
    }
}
