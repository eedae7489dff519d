/*
 * Describes one field of a review project by name, display name and format; the int format type is
 * cast to the enum unchecked, so unknown numbers keep their raw value.
 */
namespace DiscoveryPortal.Domain.Review
{
    public class ReviewProjectField
    {
        public ReviewProjectField(string name, string displayName, int formatType)
        {
            DisplayName = displayName;
            FormatType = (ReviewFieldFormatType)formatType;
            Name = name;
        }

        public string DisplayName { get; set; }

        public ReviewFieldFormatType FormatType { get; set; }

        public string Name { get; set; }
    }
}
