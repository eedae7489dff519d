/*
 * Supplies a fixed, read-only list of three field names, building a new collection on each access.
 */
using System.Collections.ObjectModel;

namespace VELMELIA.RelativityApi.Fields;
internal static class ExportedFields
{
    public static ReadOnlyCollection<string> FieldList => new(["File Name", "Time Zone Field", "Password Protected"]);
}
