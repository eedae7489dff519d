/*
 * A read-only, case-insensitive lookup of fields by name, which can also flatten composite fields
 * into the underlying fields they wrap.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

#pragma warning disable 1591

namespace IXVARO.IxvaroInterop.Fields
{
	public class FieldCollection : ReadOnlyDictionary<string, IField>
	{
		public FieldCollection( IEnumerable<IField> fields )
			: base( fields.ToDictionary( x => x.Name, x => x, StringComparer.InvariantCultureIgnoreCase ) )
		{
		}

		public IEnumerable<IField> ConcreteFields => Values.SelectMany( GetConcreteFields );

		/// <summary>
		/// Recurses through WrappedFields, so nested composites are flattened down to their
		/// non-composite leaves.
		/// </summary>
		private static IEnumerable<IField> GetConcreteFields( IField field )
		{
			var composite = field as ICompositeField;
			if ( composite == null )
			{
				yield return field;
			}
			else
			{
				foreach ( IField descendent in composite.WrappedFields.SelectMany( GetConcreteFields ) )
				{
					yield return descendent;
				}
			}
		}

		/// <summary>
		/// Filters the flattened leaves with IsExtended, so extended fields wrapped inside
		/// composites are still found.
		/// </summary>
		public IEnumerable<IField> ExtendedFields => ConcreteFields.Where( f => f.IsExtended() );
	}
}
