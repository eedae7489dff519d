namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    public interface IIxvaroVolumeManager
    {
        /// <summary>
        /// Maps a path to a IXVARO volume name; GetDefaultVolume supplies the fallback.
        /// </summary>
        string GetIxvaroVolumeName(string path);
        string GetDefaultVolume();
    }
}
