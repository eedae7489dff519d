/*
 * Creates volumes from a path and lists every volume.
 */
using System.Collections.Generic;
using IXVARO.IxvaroInterop.Volume;

namespace IXVARO.IxvaroInterop.Repositories
{
	public interface IVolumeRepository
	{
		Volume.Volume Create(string path);

		IList<Volume.Volume> GetAllVolumes();
	}
}
