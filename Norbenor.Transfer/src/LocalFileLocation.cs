namespace Norbenor.Transfer
{
    /// <summary>
    /// LocalFileLocation object
    /// </summary>
    /// <remarks>An object containing the source or destination file information of a local machine(this).</remarks>
    public class LocalFileLocation : FileLocation
    {
    }
}
