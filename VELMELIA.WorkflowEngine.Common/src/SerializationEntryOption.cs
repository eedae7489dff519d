/*
 * Integer codes for the operation on a serialized entry: add, add-or-update, update or remove.
 */
namespace VELMELIA.WorkflowEngine.Common
{
    public enum SerializationEntryOption : int
    {
        Add = 0,
        AddOrUpdate = 1,
        Update = 2,
        Remove = 3
    }
}
