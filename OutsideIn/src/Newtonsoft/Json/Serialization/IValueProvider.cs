namespace Newtonsoft.Json.Serialization
{
    /// <summary>
    /// Reads and writes one member value on a target object during serialization.
    /// </summary>
    internal interface IValueProvider
    {
        // SetValue sets the value on the target.
        void SetValue(object target, object value);
        // GetValue gets the value from the target.
        object GetValue(object target);
    }
}
