namespace VELMELIA.GenUtils.Util
{
    /// <summary>
    /// Path helpers that callers can substitute; PathImpl forwards to System.IO.Path.
    /// </summary>
    public interface IPath
    {
        string Combine(params string[] parts);

        string GetDirectoryName(string casePath);

        string GetTempFileName();

        string GetTempPath();
    }
}
