using System;

namespace IXVARO.IxvaroInterop.Fields
{
	/// <summary>
	/// Describes one document field: its name, type, length and system/locked flags. Equality
	/// covers name, type, system, locked and length, but not the internal, extended, category or
	/// display settings.
	/// </summary>
	public sealed class FieldDefinition
	{
		public const string OfficeProperties = "Office Properties";

		public const string CustomMetadata = "Custom Metadata";

		private readonly string _name;

		private readonly FieldType _type;

		private readonly bool _system;

		private readonly bool _locked;

		private readonly int _length;

		private readonly bool _isInternal;

		private readonly bool _isExtended;

		private readonly string _category;

		private readonly string _displayAs;

		private readonly bool _supported;

		public string Name => _name;

		public FieldType Type => _type;

		public bool System => _system;

		public bool Locked => _locked;

		public int Length => _length;

		public bool IsSupported => _supported;

		/// <summary>
		/// True if this is the definition for a field that is not stored in either:
		/// EdFields, EdFields{Custodian|EdSession}Extended, or DOCFiles
		/// Example: Volume, BegDoc#, DocOrder
		/// </summary>
		internal bool IsInternalField => _isInternal;

		/// <summary>
		/// True if this is the definition for a field that is stored as extended in
		/// EdFieldsCustodianExtended or EdFieldsEsExtended
		/// </summary>
		internal bool IsExtended => _isExtended;

		/// <summary>
		/// For extended fields, this is the field category that the field belongs to.
		/// Office Properties, Custom Metadata, etc...
		/// </summary>
		internal string Category => _category;

		/// <summary>
		/// Falls back to Name when no display name was given, so an empty string behaves the same
		/// as null here.
		/// </summary>
		public string DisplayAs
		{
			get
			{
				if (!string.IsNullOrEmpty(_displayAs))
				{
					return _displayAs;
				}
				return _name;
			}
		}

		/// <summary>
		/// Public callers can never create system, locked or internal definitions; only this
		/// assembly can set those flags.
		/// </summary>
		public FieldDefinition(string name, FieldType type, int length = 0, bool isExtended = false, string category = "", string displayAs = "")
			: this(name, type, length, system: false, locked: false, isInternal: false, isExtended, category, displayAs)
		{
		}

		internal FieldDefinition(string name, FieldType type, int length, bool system, bool locked, bool isInternal = false, bool isExtended = false, string category = "", string displayAs = "")
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			// Extended fields are checked before any state is stored, so an invalid definition
			// never exists.
			if (isExtended && type != FieldType.Text)
			{
				throw new ArgumentException("Extended fields can only be of type Text", "isExtended");
			}
			_name = name;
			_type = type;
			_length = length;
			_system = system;
			_locked = locked;
			// Support is worked out once from the type table, so a type missing from
			// FieldSupportHelper gives IsSupported false instead of throwing here.
			_supported = FieldSupportHelper.IsSupported(type);
			_isInternal = isInternal;
			_isExtended = isExtended;
			_category = category;
			_displayAs = displayAs;
		}

		public override bool Equals(object obj)
		{
			return (obj != null && obj is FieldDefinition) ? Equals((FieldDefinition)obj) : false;
		}

		private bool Equals(FieldDefinition obj)
		{
			if (!(_name == obj._name) || _type != obj._type || _system != obj._system || _locked != obj._locked)
			{
				return false;
			}
			return _length == obj._length;
		}

		/// <summary>
		/// Hashing by name alone stays consistent with Equals, because equal definitions always
		/// share a name.
		/// </summary>
		public override int GetHashCode()
		{
			return _name.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("[{0}: {1}]", Name, Type);
		}
	}
}
