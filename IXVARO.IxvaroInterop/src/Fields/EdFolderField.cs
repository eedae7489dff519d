/*
 * Shows a lookup ID as an EdFolder object. Reads fetch the folder from EdFolderManager by the
 * stored ID. Writes store the folder's Id in the wrapped LookupField, which holds the value and
 * the modification state.
 */
using System;
using System.Collections.Generic;
using IXVARO.IxvaroInterop.EdFolders;

namespace IXVARO.IxvaroInterop.Fields
{
	internal class EdFolderField : IField<EdFolder>, ICompositeField
	{
		private readonly EdFolderManager _manager;
		private readonly LookupField _base;

		public EdFolderField( LookupField @base, EdFolderManager manager )
		{
			if ( manager == null )
				throw new ArgumentNullException(nameof(manager));
			if ( @base == null )
				throw new ArgumentNullException(nameof(@base));

			_manager = manager;
			_base = @base;
		}

		public bool IsModified => _base.IsModified;

		public string Name => @"EdFolder";

		public EdFolder Value
		{
			// A null ID reads as null. Otherwise the object comes from the manager on every read.
			get { return _base.Value == null ? null : _manager.Get( _base.Value.Value ); }
			set
			{
				if ( value == null )
				{
					_base.Value = null;
				}
				else
				{
					_base.Value = value.Id;
				}
			}
		}

		public IList<IField> WrappedFields => new IField[] { _base };

		object IField.Value
		{
			get { return Value; }
			// The cast throws for objects that are not EdFolder. Null passes and clears the ID.
			set { Value = ( EdFolder )value; }
		}

	}
}
