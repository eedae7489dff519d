/*
 * Extends IxvaroField with three values that can be set only in an object initializer: a custom
 * field type, a read-only collection of other field identifiers, and a flag for using the parent
 * value.
 */
using DiscoveryPortal.Domain.Fields;

namespace DiscoveryPortal.Ixvaro.Fields;

[Serializable]
public sealed record IxvaroCustomField : IxvaroField
{
    #region Fields/Consts

    private readonly IxvaroCustomFieldType _customFieldType;

    private readonly IReadOnlyCollection<IxvaroFieldId> _fields;

    private readonly bool _useParentValue;

    #endregion

    public IxvaroCustomFieldType CustomFieldType
    {
        get => _customFieldType;
        init => _customFieldType = value;
    }

    public IReadOnlyCollection<IxvaroFieldId> Fields
    {
        get => _fields;
        init => _fields = value;
    }

    public bool UseParentValue
    {
        get => _useParentValue;
        init => _useParentValue = value;
    }
}
