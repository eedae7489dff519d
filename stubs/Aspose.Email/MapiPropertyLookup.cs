// Part of the stand-in for Aspose.Email.Mapi's MapiPropertyCollection: as in the library, looking
// up a tag the item does not hold gives null (callers write `Properties[tag] ?? ...`).
namespace Aspose.Email.Mapi
{
    public partial class MapiPropertyCollection
    {
        public new MapiProperty this[long tag]
        {
            get => TryGetValue(tag, out var p) ? p : null;
            set => base[tag] = value;
        }
    }
}
