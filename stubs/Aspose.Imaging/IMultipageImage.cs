// Stand-in for Aspose.Imaging.IMultipageImage: an image made of pages.
namespace Aspose.Imaging
{
    public interface IMultipageImage
    {
        Image[] Pages { get; }
    }
}
