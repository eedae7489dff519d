/*
 * Two enums for export fields, one for a field's category and one for its data type, each with
 * explicit integer values.
 */
using System;

namespace IXVARO.Eda.Processes.Export
{
    public enum FieldCategory
    {
        General = 0,
        Tags = 1,
        Custom = 2
    }
    public enum ExportFieldTypes
    {
        String = 0,
        DateTime = 1,
        Boolean = 2,
        Numeric = 3,
        LongNumeric = 4,
        Decimal = 5,
        Guid = 6
    }
}
