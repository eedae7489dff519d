using System.Collections.Generic;
using IXVARO.IxvaroInterop.Volume;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect.Interop
{
    public interface IIxvaroCaseVolumeManager
    {
        /// <summary>
        /// Creates and lists IXVARO volumes.
        /// </summary>
        void CreateVolume(string path);
        IEnumerable<Volume> GetAllVolumes();
    }
}
