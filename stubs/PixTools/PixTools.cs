// Stand-in for the PixTools toolkit: the file types, toolkit registration and the viewer control
// base class that 069 IxvaroOcrServer uses.
namespace PixTools
{
    public enum PixFileType
    {
        None,
        TiffMultiPage,
        Jpeg,
        Png,
        Bmp,
        Gif,
        Pdf
    }

    /// <summary>
    /// Toolkit registration. The stand-in has no licensed features to unlock: it keeps the name it
    /// is given and checks nothing.
    /// </summary>
    public static class PixRegister
    {
        public static string RegisteredName { get; private set; }

        public static void Register(string name)
        {
            RegisteredName = name;
        }
    }
}

namespace PixTools.WinControls
{
    /// <summary>
    /// The toolkit's image viewer control. Only used here as a base class whose members nobody
    /// calls, so the stand-in is a plain class (no window is created).
    /// </summary>
    public class PixView
    {
    }
}
