/*
 * Presents a lookup field holding a volume id as that volume's path, translating in both
 * directions through the volume manager. The id field remains the stored value and tracks
 * modification.
 */
using System.Collections.Generic;
using IXVARO.IxvaroInterop.Volume;

namespace IXVARO.IxvaroInterop.Fields
{
	public class VolumeField : IField<string>, IField, ICompositeField
	{
		private readonly LookupField _baseField;

		private readonly VolumeManager _volumes;

		public bool IsModified => _baseField.IsModified;

		public string Name => "Volume";

		public string Value
		{
			get
			{
				if (!_baseField.Value.HasValue)
				{
					return null;
				}
				// Each read asks the manager to resolve the id; for example, id 3 becomes that
				// volume's Path.
				return _volumes.GetVolume(_baseField.Value.Value).Path;
			}
			set
			{
				_baseField.Value = _volumes.GetVolume(value).ID;
			}
		}

		object IField.Value
		{
			get
			{
				return Value;
			}
			set
			{
				// Non-string values are converted with ToString before the lookup by path.
				Value = value.ToString();
			}
		}

		/// <summary>
		/// Returns a new one-element array on each call, exposing the underlying id field.
		/// </summary>
		public IList<IField> WrappedFields => new IField[1] { _baseField };

		public VolumeField(LookupField baseField, VolumeManager volumes)
		{
			if (baseField == null)
			{
				throw new System.ArgumentNullException("baseField");
			}
			if (volumes == null)
			{
				throw new System.ArgumentNullException("volumes");
			}
			_baseField = baseField;
			_volumes = volumes;
		}
	}
}
