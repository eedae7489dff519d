/*
 * Shows a numeric lookup field as a custodian name. Reads resolve the stored ID to a name through
 * CustodianManager. Writes resolve a name to its ID and store that in the wrapped LookupField,
 * which also keeps the modification state.
 */
using System;
using System.Collections.Generic;
using IXVARO.IxvaroInterop.Custodians;

namespace IXVARO.IxvaroInterop.Fields
{
	internal class CustodianField : IField<string>, ICompositeField
	{
		private readonly LookupField _baseField;
		private readonly CustodianManager _custodians;

		public CustodianField( LookupField baseField, CustodianManager custodians )
		{
			if (baseField == null)
				throw new ArgumentNullException(nameof(baseField));
			if (custodians == null)
				throw new ArgumentNullException(nameof(custodians));

			_baseField = baseField;
			_custodians = custodians;
		}

		public bool IsModified => _baseField.IsModified;

		/// <summary>
		/// The name is fixed and does not come from the wrapped field's definition.
		/// </summary>
		public string Name => @"Custodian";

		public string Value
		{
			// A null ID reads as a null name. Otherwise the name comes from the manager's record
			// for that ID.
			get { return _baseField.Value == null ? null : _custodians.GetCustodian(_baseField.Value.Value).Name; }
			// The setter has no null branch. The value is always passed to GetCustodian, and that
			// custodian's ID is stored.
			set { _baseField.Value = _custodians.GetCustodian( value ).ID; }
		}

		public IList<IField> WrappedFields => new IField[] { _baseField };

		object IField.Value
		{
			get { return Value; }
			// The untyped setter converts any object to text with ToString before resolving it as
			// a custodian name.
			set { Value = value.ToString(); }
		}

	}
}
