/*
 * Holds typed field values against a fixed set of field definitions given at construction, and
 * rejects any read or write of an undefined id. Every public accessor first validates the id, then
 * checks the requested CLR type against the defined type. String-typed fields store primitives,
 * decimals, enums and their nullable forms as text, and a TypeConverter turns that text back on
 * read. The generic subrecord adds a typed identifier. Because these are records, a with-copy
 * copies the dictionary references, so the copy and the original share their field values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace VELMELIA.Communicator
{
    public record Document
    {
        /// <summary>
        /// The constructor replaces this empty map with one built from its argument; no code below
        /// adds to it or removes from it.
        /// </summary>
        private readonly IDictionary<FieldId, FieldDefinition> fieldDefinitions = new Dictionary<FieldId, FieldDefinition>();
        /// <summary>
        /// Holds only values that have been set; a defined id without an entry reads as null.
        /// </summary>
        private readonly IDictionary<FieldId, object?> fields = new Dictionary<FieldId, object?>();

        public Document( IEnumerable<FieldDefinition> fieldDefinitions )
        {
            // ToDictionary throws ArgumentException if two definitions share a FieldId. FieldId is
            // a record, so new FieldId(1) and new FieldId("1") count as the same id.
            this.fieldDefinitions = fieldDefinitions.ToDictionary( f => f.FieldId, f => f );
        }

        /// <summary>
        /// Raw access with no type checks or conversion; the setter is private, so outside code
        /// writes only through SetValue.
        /// </summary>
        public object? this[FieldId fieldId]
        {
            get
            {
                this.ValidateFieldId( fieldId );
                // A defined but never-set field returns null rather than throwing.
                return this.fields.TryGetValue( fieldId, out object? value )
                    ? value
                    : null;
            }
            // Adds or overwrites the entry; nothing here checks the value against the definition,
            // which SetValue does first.
            private set
            {
                if ( this.fields.ContainsKey(fieldId) )
                {
                    this.fields[fieldId] = value;
                }
                else
                {
                    this.fields.Add( fieldId, value );
                }

            }
        }

        /// <summary>
        /// Exposes the definitions, not the stored values.
        /// </summary>
        public IEnumerable<FieldDefinition> Fields => this.fieldDefinitions.Values;

        /// <summary>
        /// Gets the value of a field as defined by the <see cref="FieldDefinition"/> for this field.
        /// </summary>
        public object? GetValue( FieldId fieldId )
        {
            // Returns the stored object unconverted; for a non-nullable value-type field that was
            // never set, the stored null makes ValidateNullable throw.
            this.ValidateFieldId( fieldId );
            object? value = this[fieldId];
            this.ValidateNullable( fieldId, value );
            return value;
        }

        /// <summary>
        /// Gets the value of a specific FieldDefinition with the type T.  If the field definition value is not of type T
        /// then an exception is thrown.
        /// </summary>
        public T? GetValue<T>( FieldId fieldId )
            => ( T?) this.GetValue( fieldId, typeof( T ) );

        /// <summary>
        /// Gets the value converted to the provided <paramref name="type"/> in the call.
        /// </summary>
        public object? GetValue( FieldId fieldId, Type type )
        {
            this.ValidateFieldId( fieldId );
            // Throws before any read if the requested type is incompatible with the definition.
            this.ValidateTypeAgainstFieldDefinition( fieldId, type );
            object? fieldValue = this[fieldId];
            // Example: on a string field holding "42", asking for int converts to 42, while "abc"
            // fails to parse and comes back as 0. Any other field returns the stored object, so
            // the caller's cast must match it.
            return this.CanUseAsStringForField( fieldId, type )
                ? ConvertFromStringObject( type, fieldValue )
                : fieldValue;
        }

        /// <summary>
        /// Gets the value of a FieldDefinition as a string.
        /// </summary>
        public string? GetValueAsString( FieldId fieldId, string arraySeparator = ";" )
        {
            this.ValidateFieldId( fieldId );
            // No type check here: null or unset gives an empty string, and collections are joined,
            // e.g. int[] {1, 2} gives "1;2".
            return GetString( this[fieldId], arraySeparator );
        }

        /// <summary>
        /// Sets the value of a specified FieldDefinition to the value provided.
        /// </summary>
        public void SetValue<T>( FieldId fieldId, T value )
            => this.SetValue( fieldId, typeof( T ), value );

        /// <summary>
        /// Sets the value of a field.
        /// </summary>
        public void SetValue( FieldId fieldId, Type type, object? value )
        {
            this.ValidateFieldId( fieldId );
            // Checks both the declared type and the value's runtime type; see
            // ValidateTypeForWrite.
            this.ValidateTypeForWrite( fieldId, type, value );
            this.ValidateNullable( fieldId, value );
            // Example: SetValue<int>(id, 42) on a string field passes validation through
            // CanUseAsStringForField and stores "42", which GetValue<int> later parses back; a
            // null value stays null.
            if ( this.CanUseAsStringForField( fieldId, type ) )
            {
                this[fieldId] = value?.ToString();
            }
            else
            {
                // Every other accepted value is stored as given, without conversion to the field's
                // type.
                this[fieldId] = value;
            }
        }

        #region Private Protected
        /// <summary>
        /// Each public accessor calls this first, so later lookups into fieldDefinitions cannot hit
        /// a missing key.
        /// </summary>
        protected void ValidateFieldId( FieldId fieldId )
        {
            if (!this.fieldDefinitions.ContainsKey( fieldId ) )
            {
                throw new InvalidOperationException( $"The field id specified is not defined {fieldId}" );
            }
        }
        /// <summary>
        /// Accepts the requested type if any rule below matches, tried in order; otherwise it
        /// throws InvalidOperationException naming both types.
        /// </summary>
        protected void ValidateTypeAgainstFieldDefinition( FieldId fieldId, Type type )
        {
            FieldDefinition fieldDefinition = this.fieldDefinitions[fieldId];
            if ( this.IsFieldExactType( fieldDefinition.Type, type ) )
            {
                return;
            }
            // Passes when the field type is assignable to the requested one, e.g. reading a string
            // field as object.
            if ( this.CanConvertTo( fieldDefinition.Type, type ) )
            {
                return;
            }
            if ( this.CanUseAsStringForField( fieldId, type ) )
            {
                return;
            }
            // Passes for a nullable field used as its underlying type, e.g. an int? field read as
            // int.
            if ( Nullable.GetUnderlyingType( fieldDefinition.Type ) == type )
            {
                return;
            }
            // Enums and their underlying integral type are accepted both ways, e.g. an enum field
            // backed by int read as int, or an int field written as that enum.
            if ( fieldDefinition.Type.IsEnum && Enum.GetUnderlyingType( fieldDefinition.Type ) == type )
            {
                return;
            }
            if ( type.IsEnum && Enum.GetUnderlyingType( type ) == fieldDefinition.Type )
            {
                return;
            }
            throw new InvalidOperationException( $"Cannot use a value of type {type.FullName} with " +
                $"a field of type {fieldDefinition.Type.FullName}. (FieldId: {fieldId.Value})" );
        }
        #endregion

        #region Private
        /// <summary>
        /// Reached only for types CanUseAsStringForField accepted: primitives, decimal, enums, and
        /// nullable primitives or decimal. Each fallback returns the type's default.
        /// </summary>
        private static object? ConvertFromStringObject( Type type, object? value )
        {
            if ( value == null && IsNullable( type, out _ ) )
            {
                //For nullable structures we must return "new" default value, it warps to null when needed.
                return Activator.CreateInstance( type );
            }
            // A non-string value cannot be parsed, so it yields the default, e.g. 0 for int.
            if ( value is not string s )
            {
                return Activator.CreateInstance( type );
            }
            System.ComponentModel.TypeConverter? converter = TypeDescriptor.GetConverter( type );
            if ( converter != null )
            {
                // Parse errors are swallowed and fall through to the default below, so a caller
                // cannot tell "abc" read as int from a stored zero.
                try
                {
                    return converter.ConvertFromString( s );
                }
                catch { }
            }
            return Activator.CreateInstance( type );
        }
        private static bool IsNullable( Type type, out Type? underlyingType )
        {
            underlyingType = Nullable.GetUnderlyingType( type );
            return underlyingType != null;
        }
        /// <summary>
        /// True for identical types and for base classes or interfaces of source; numeric widening
        /// is not considered, so int to long is false.
        /// </summary>
        private bool CanConvertTo( Type source, Type target ) => target.IsAssignableFrom( source );
        /// <summary>
        /// Runs three stages. First, the declared type or the value's runtime type must be
        /// assignable to the field. Second, a declared type that is a base of the field type is
        /// allowed only with null. Anything else falls back to the read rules.
        /// </summary>
        private void ValidateTypeForWrite( FieldId fieldId, Type type, object? value )
        {
            Type fieldType = this.fieldDefinitions[fieldId].Type;
            if ( this.CanConvertTo( type, fieldType ) || ( value != null && this.CanConvertTo( value.GetType(), fieldType ) ) )
            {
                return;
            }
            if ( this.CanConvertTo( fieldType, type ) )
            {
                if ( value == null )
                {
                    return;
                }
                // Example: a string field set with type object and value 5 fails the first check
                // and matches the second, then throws here because 5 is not a string.
                throw new InvalidOperationException( $"Cannot use a value of type {value.GetType().FullName} with " +
                    $"a field of type {fieldType.FullName}. (FieldId: {fieldId.Value})" );
            }
            this.ValidateTypeAgainstFieldDefinition( fieldId, type );
        }
        /// <summary>
        /// True only for string fields whose requested type is a primitive, decimal, enum, or
        /// nullable primitive or decimal; DateTime and Guid return false and are not stored as
        /// text.
        /// </summary>
        private bool CanUseAsStringForField( FieldId fieldId, Type type )
        {
            if ( this.fieldDefinitions[fieldId].Type != typeof( string ) )
            {
                return false;
            }
            if ( this.IsPrimitiveLike( type ) )
            {
                return true;
            }
            if ( type.IsEnum )
            {
                return true;
            }
            Type? nullableType = Nullable.GetUnderlyingType( type );
            return nullableType != null && this.IsPrimitiveLike( nullableType );
        }
        /// <summary>
        /// Each item goes through GetString, so nested collections flatten with the same separator,
        /// e.g. lists {1, 2} and {3} give "1;2;3". Null items become empty entries.
        /// </summary>
        private string GetEnumerableString( System.Collections.IEnumerable enumerable, string arraySeparator )
        {
            if ( enumerable == null )
            {
                return string.Empty;
            }
            List<string?> result = new();
            foreach ( object? item in enumerable )
            {
                result.Add( GetString( item, arraySeparator ) );
            }
            return string.Join( arraySeparator, result.ToArray() );
        }
        /// <summary>
        /// Order matters: strings return before the IEnumerable case, which would otherwise split
        /// them into characters. The final ToString uses the current culture for types such as
        /// double and DateTime.
        /// </summary>
        private string? GetString( object? value, string arraySeparator )
        {
            if ( value == null )
            {
                return string.Empty;
            }
            if (value is string stringValue)
            {
                return stringValue;
            }
            if ( value.GetType().IsPrimitive )
            {
                return value?.ToString() ?? string.Empty;
            }
            if ( value is string[] stringArray )
            {
                return string.Join( arraySeparator, stringArray );
            }
            if ( value is IEnumerable<string?> stringEnumerable )
            {
                return string.Join( arraySeparator, stringEnumerable.ToArray() );
            }
            if ( value is System.Collections.IEnumerable enumerable )
            {
                return this.GetEnumerableString( enumerable, arraySeparator );
            }
            return value?.ToString() ?? string.Empty;
        }
        /// <summary>
        /// Null on either side counts as not equal rather than throwing.
        /// </summary>
        private bool IsFieldExactType( Type first, Type second )
        {
            if ( first == null || second == null )
            {
                return false;
            }
            return first == second;
        }

        /// <summary>
        /// Treats decimal like the CLR primitives; other structs such as DateTime are excluded.
        /// </summary>
        private bool IsPrimitiveLike( Type type )
        {
            if ( type.IsPrimitive )
            {
                return true;
            }
            if ( type == typeof( decimal ) )
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Rejects null only for non-nullable value-type fields; reference types and
        /// Nullable&lt;T&gt; fields accept it.
        /// </summary>
        private void ValidateNullable( FieldId fieldId, object? value )
        {
            if ( value != null )
            {
                return;
            }
            FieldDefinition fieldDefinition = this.fieldDefinitions[fieldId];
            Type type = fieldDefinition.Type;
            if (!type.IsValueType )
            {
                return;
            }
            if (Nullable.GetUnderlyingType( type ) != null)
            {
                return;
            }
            throw new InvalidOperationException( $"The field type {fieldDefinition.Type} is not nullable but null "+
                $"was prodided as a value. (FieldId: {fieldId})" );
        }

        #endregion
    }

    /// <summary>
    /// Adds an identifier to a Document; the explicit interface member returns the same object
    /// typed as IDocumentIdentifier.
    /// </summary>
    public record Document<TIdentifier> : Document, IDocument
        where TIdentifier : IDocumentIdentifier
    {
        public Document( TIdentifier identifier, IEnumerable<FieldDefinition> fieldDefinitions )
            : base(fieldDefinitions)
        {
            this.Identifier = identifier;
        }

        public TIdentifier Identifier { get; }

        IDocumentIdentifier IDocument.Identifier => this.Identifier;
    }
}
