using System.Runtime.InteropServices;

namespace IxvaroMetadataLib
{
    /// <summary>
    /// One metadata entry read from a document: its name, its value as text, its type, the
    /// category it is shown under, and whether it is a custom (user-defined) property.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DocumentProperty
    {
        public DocumentProperty(string name, string value, PropertyType type, string category, bool isCustomProperty)
        {
            Name = name;
            Value = value;
            Type = type;
            Category = category;
            IsCustomProperty = isCustomProperty;
        }

        public string Name { get; }

        public string Value { get; }

        public PropertyType Type { get; }

        public string Category { get; }

        public bool IsCustomProperty { get; }

        public override string ToString()
        {
            return Name + ": " + Value;
        }
    }
}
