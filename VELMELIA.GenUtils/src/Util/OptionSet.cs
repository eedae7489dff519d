namespace VELMELIA.GenUtils.Util
{
    /// <summary>
    /// Command line option parsing ("p|port=" takes a value, "d|dev-mode" is a switch); the work
    /// is done by the Mono.Options package.
    /// </summary>
    public class OptionSet : Mono.Options.OptionSet
    {
    }
}
