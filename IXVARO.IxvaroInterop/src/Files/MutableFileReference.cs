/*
 * Exposes a string field's value as a file path, so reading or setting Path reads or writes the
 * field directly, through any validation the field applies.
 */
using System;
using IXVARO.IxvaroInterop.Fields;

namespace IXVARO.IxvaroInterop.Files
{
	public class MutableFileReference : IFileReference
	{
		private readonly IField<string> _field;

		public MutableFileReference( IField<string> field )
		{
			if ( field == null )
			{
				throw new ArgumentNullException( nameof( field ) );
			}

            _field = field;
		}

		public string Path
		{
			get { return _field.Value; }
			set { _field.Value = value; }
		}
	}
}
