/*
 * Base class for typed field values. It binds a field to one definition whose type must match,
 * runs the subclass's Validate before every store, and tracks changes through an
 * UpdateTrackingReference. The untyped IField.Value checks types before passing values to the
 * typed setter.
 */
using System;

#pragma warning disable 1591

namespace IXVARO.IxvaroInterop.Fields
{
    public abstract class Field<T> : IField<T>, IFieldsTableField, IFieldInternal
    {
	    /// <summary>
	    /// Subclasses throw here to reject a value. Returning normally lets the value be stored.
	    /// </summary>
	    protected abstract void Validate( T value );

        private readonly FieldDefinition _definition;
        private readonly UpdateTrackingReference<T> _value = new UpdateTrackingReference<T>();

        protected Field( FieldDefinition definition, FieldType requiredFieldType )
        {
            if ( definition == null )
            {
                throw new ArgumentNullException( nameof( definition ) );
            }
            // Each subclass passes its own FieldType, so, for example, a DateField given a Text
            // definition throws here.
            if ( definition.Type != requiredFieldType )
            {
                throw new ArgumentException( GetType().Name + " can only be created for " + requiredFieldType + " field definitions. (Definition for field of type \"" + definition.Type + "\" was supplied.)", nameof( definition ) );
            }

            _definition = definition;
        }

        public string Name => Definition.Name;

        public FieldDefinition Definition => _definition;

        public bool IsModified
        {
            get { return _value.IsModified; }
            // The modification flag can be set directly, for instance to clear it without changing
            // the value.
            set { _value.IsModified = value; }
        }

        public T Value
        {
            get { return _value.Value; }
            set
            {
                // Validation comes first, so a rejected value never reaches the tracker and the
                // old value stays.
                Validate(value);
                _value.Value = value;
            }
        }

        object IField.Value
        {
            get { return Value; }
            set
            {
                // The check uses is T, so boxed values of other numeric types are refused. An int
                // is rejected by a long? field.
                if ( value != null && !( value is T ) )
                {
                    throw new ArgumentException( $@"Cannot accept value of type ""{value.GetType().Name}"". {GetType().Name} only accepts values of type {typeof( T ).Name}." );
                }

                // Null becomes default(T), which is null for reference and nullable types but zero
                // or its equivalent for non-nullable value types.
                Value = value == null ? default( T ) : ( T )value;
            }
        }
    }
}
