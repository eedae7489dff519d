/*
 * Decorates another field factory. After the inner factory builds its fields, lookup fields with
 * certain names are replaced by richer field objects made by the supplied delegates. Every other
 * field passes through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.IxvaroInterop.Fields
{
	internal class LookupFieldWrapper : IFieldFactory
	{
		private readonly IFieldFactory _base;

		private readonly Func<LookupField, CustodianField> _createCustodianField;

		private readonly Func<LookupField, EdSessionField> _createEdSessionField;

		private readonly Func<LookupField, EdFolderField> _createEdFolderField;

		private readonly Func<LookupField, EdSourceField> _createEdSourceField;

		private readonly Func<LookupField, VolumeField> _createVolumeField;

		internal LookupFieldWrapper(IFieldFactory @base, Func<LookupField, CustodianField> createCustodianField, Func<LookupField, EdSessionField> createEdSessionField, Func<LookupField, EdFolderField> createEdFolderField, Func<LookupField, EdSourceField> createEdSourceField, Func<LookupField, VolumeField> createVolumeField)
		{
			if (@base == null)
			{
				throw new ArgumentNullException("base");
			}
			if (createCustodianField == null)
			{
				throw new ArgumentNullException("createCustodianField");
			}
			if (createEdSessionField == null)
			{
				throw new ArgumentNullException("createEdSessionField");
			}
			_base = @base;
			_createCustodianField = createCustodianField;
			_createEdSessionField = createEdSessionField;
			_createEdFolderField = createEdFolderField;
			_createEdSourceField = createEdSourceField;
			_createVolumeField = createVolumeField;
		}

		public IEnumerable<IField> BuildFields(IEnumerable<FieldDefinition> fieldDefinitions)
		{
			// The projection is deferred, so the inner result is enumerated again, and wrappers
			// are created anew, on each enumeration.
			return from x in _base.BuildFields(fieldDefinitions)
				select Wrap(x);
		}

		private IField Wrap(IField field)
		{
			// The LookupField overload returns null for anything it does not replace, so the
			// original field is kept.
			return Wrap(field as LookupField) ?? field;
		}

		private IField Wrap(LookupField field)
		{
			// The field must be a LookupField and its definition must be of type Lookup before any
			// name is considered.
			if (field == null || field.Definition.Type != FieldType.Lookup)
			{
				return null;
			}
			// Names must match exactly, including case. For example, "Volume" goes to the volume
			// delegate, while "volume" stays a plain LookupField.
			switch (field.Name)
			{
			case "CustodianID":
				return _createCustodianField(field);
			case "EDSessionID":
				return _createEdSessionField(field);
			case "EDFolderID":
				return _createEdFolderField(field);
			case "EDSourceID":
				return _createEdSourceField(field);
			case "Volume":
				return _createVolumeField(field);
			default:
				return null;
			}
		}
	}
}
