/*
 * Two mapping modes, Extension or FileType; Extension is the default.
 */
namespace IXVARO.Dps
{
    public enum FileTypeMappingModes
    {
        Extension = 0,
        FileType = 1,
    }
}
