/*
 * Keeps a lazily loaded in-memory list of the case's volumes in front of a volume repository, and
 * lets callers enumerate, look up and create volumes. A lookup that misses reloads the list once
 * before throwing KeyNotFoundException. A create that hits a duplicate reloads the list before
 * rethrowing, so entries made elsewhere are picked up. EnsureVolumeExists combines these to return
 * an existing volume or create one.
 */
using System;
using System.Collections.Generic;
using IXVARO.IxvaroInterop.Repositories;
using System.Linq;
using VELMELIA.GenUtils.Extensions;

namespace IXVARO.IxvaroInterop.Volume
{
    public class VolumeManager : IEnumerable<Volume>
    {
        private readonly IVolumeRepository _repository;
        /// <summary>
        /// Null until first read through Volumes or a refresh; GetAllVolumes reloads it from the
        /// repository on every call.
        /// </summary>
        private List<Volume> _volumes;

        internal VolumeManager(IVolumeRepository repository)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }

            _repository = repository;
        }

        private IList<Volume> Volumes
        {
            get
            {
                if (_volumes == null)
                {
                    RefreshVolumeCache();
                }

                return _volumes;
            }
        }

        public IList<Volume> GetAllVolumes()
        {
            RefreshVolumeCache();
            return Volumes;
        }

        public Volume Create(string path)
        {
            Volume volume;

            try
            {
                volume = _repository.Create(path);
            }
            catch (DuplicateNameException)
            {
                RefreshVolumeCache();
                throw;
            }

            Volumes.Add(volume);
            return volume;
        }

        public IEnumerator<Volume> GetEnumerator()
        {
            return Volumes.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void RefreshVolumeCache()
        {
            _volumes = _repository.GetAllVolumes().ToList();
        }

        internal Volume GetVolume(int id)
        {
            return GetVolume(c => c.ID == id);
        }

        internal Volume GetVolume(string name)
        {
            return GetVolume(c => c.Path.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        private Volume GetVolume(Func<Volume, bool> predicate)
        {
            // SingleOrDefault throws InvalidOperationException if more than one cached volume
            // matches, for example two paths differing only in case on a name lookup.
            Volume volume = Volumes.SingleOrDefault(predicate);

            if (volume == null)
            {
                RefreshVolumeCache();
                volume = Volumes.SingleOrDefault(predicate);
            }

            if (volume == null)
            {
                throw new KeyNotFoundException("Could not find specified volume");
            }

            return volume;
        }

        public Volume EnsureVolumeExists(string path, string imageDirectory)
        {
            string volumePath;

            // A path under the image directory is stored relative to it. For example,
            // "D:\Images\Vol1" with image directory "D:\Images" becomes "." followed by
            // AddBackslash of "\Vol1".
            if (path.StartsWith(imageDirectory, StringComparison.InvariantCultureIgnoreCase))
            {
                volumePath = $".{path.Substring(imageDirectory.Length).AddBackslash()}";
            }
            else
            {
                volumePath = path;
            }
            try
            {
                return GetVolume(volumePath);
            }
            catch (KeyNotFoundException)
            {
                try
                {
                    return Create(volumePath);
                }
                catch (DuplicateNameException)
                {
                    return GetVolume(volumePath);
                }
            }
        }

    }
}
