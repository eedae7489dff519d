using DiscoveryPortal.Ixvaro.Fields;
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs
{
    /// <summary>
    /// IXVARO field ids become transfer field ids by their text, so equal ids give equal FieldIds.
    /// </summary>
    internal static class IxvaroFieldIdExtensions
    {
        public static FieldId ToFieldId(this IxvaroFieldId fieldId) => new FieldId((string)fieldId);

        public static FieldId ToFieldId(this IxvaroField field) => field.Id.ToFieldId();
    }
}
