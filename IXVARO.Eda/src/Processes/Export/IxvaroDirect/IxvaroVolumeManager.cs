using System.Collections.Generic;
using System.Linq;
using IXVARO.Eda.Processes.Export.IxvaroDirect.Interop;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    /// <summary>
    /// Ensures a IXVARO volume exists for each export path, caching known paths lower-cased so a
    /// volume is created once.
    /// </summary>
    public class IxvaroVolumeManager : IIxvaroVolumeManager
    {
        private readonly IIxvaroCaseVolumeManager _ixvaroCaseVolumeManager;
        private HashSet<string> _volumeCache;

        public IxvaroVolumeManager(IIxvaroCaseVolumeManager ixvaroCaseVolumeManager)
        {
            _ixvaroCaseVolumeManager = ixvaroCaseVolumeManager;
        }

        public string GetIxvaroVolumeName(string path)
        {
            EnsureCacheLoaded();

            // Checked without case, so "C:\Vol" and "c:\vol" count as one volume; the path is
            // returned with its own casing.
            if (!_volumeCache.Contains(path.ToLower()))
            {
                // Volume doesn't exist, so attempt creation
                _ixvaroCaseVolumeManager.CreateVolume(path);
                // Add newly created path to the volume cache
                _volumeCache.Add(path.ToLower());
            }

            return path;
        }

        public string GetDefaultVolume()
        {
            EnsureCacheLoaded();
            // Return the first volume path since they're all on the same drive (specified when creating the initial export case)
            return _ixvaroCaseVolumeManager.GetAllVolumes().First().Path;
        }

        private void EnsureCacheLoaded()
        {
            if (this._volumeCache != null)
                return;
            // Loaded once; volumes created elsewhere later are not seen and CreateVolume would be
            // attempted for them.
            this._volumeCache = _ixvaroCaseVolumeManager.GetAllVolumes().Select(x => x.Path.ToLower()).ToHashSet();
        }
    }
}
