/*
 * Decorates another field factory: every TextField whose name is on a fixed list is replaced by a
 * BooleanStringField that maps "Y"/"N" to true/false. All other fields pass through unchanged, and
 * the wrapping happens lazily as the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.IxvaroInterop.Fields
{
	internal class BooleanStringFieldWrapper : IFieldFactory
	{
		/// <summary>
		/// The names are matched exactly and with case, through the array's default string
		/// equality.
		/// </summary>
		private static readonly string[] WrappedFields = { "DelivReceipt", "HasAnnotations", "HasBookmarks", "HasExtProps", "HasPageLimit", 
			"HasRedaction", "ReadReceipt", "SuspectExt", "SuspectOLE", "Unread", "MsgDeleted" };

		private readonly IFieldFactory _base;

		public BooleanStringFieldWrapper( IFieldFactory @base )
		{
			if ( @base == null )
				throw new ArgumentNullException( nameof( @base ) );

			_base = @base;
		}

		public IEnumerable<IField> BuildFields( IEnumerable<FieldDefinition> fieldDefinitions )
		{
			return _base.BuildFields( fieldDefinitions ).Select( WrapIfNecessary );
		}

		private static IField WrapIfNecessary( IField field )
		{
			var textField = field as TextField;

			// A listed name that was built as some other field type is left unwrapped.
			if ( textField != null && WrappedFields.Contains( textField.Name ) )
			{
				return new BooleanStringField( textField, "Y", "N" );
			}

			return field;
		}
	}
}
