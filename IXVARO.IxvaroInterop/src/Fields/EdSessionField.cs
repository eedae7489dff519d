/*
 * Maps a lookup ID to an EdSession object and back. The wrapped LookupField holds the actual ID
 * and its change flag, and EdSessionManager resolves IDs to sessions when the value is read.
 */
using System;
using System.Collections.Generic;
using IXVARO.IxvaroInterop.EdSessions;

namespace IXVARO.IxvaroInterop.Fields
{
	internal class EdSessionField : IField<EdSession>, ICompositeField
    {
        private readonly EdSessionManager _manager;
        private readonly LookupField _base;

        public EdSessionField( LookupField @base, EdSessionManager manager )
        {
            if ( manager == null )
                throw new ArgumentNullException(nameof(manager));
            if ( @base == null )
                throw new ArgumentNullException(nameof(@base));

            _manager = manager;
            _base = @base;
        }

        /// <summary>
        /// The name is fixed, so collections key this composite by it, not by the wrapped field's
        /// definition name.
        /// </summary>
        public string Name => "EdSession";

        public EdSession Value
        {
            // No session is kept here. Each read asks the manager again, using the stored ID.
            get { return _base.Value == null ? null : _manager.Get( _base.Value.Value ); }
            set
            {
                // Null clears the stored ID. Any other session stores only its Id, so the next
                // read returns the manager's object, not necessarily this instance.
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

        object IField.Value
        {
            get { return Value; }
            // A non-EdSession object makes the cast throw InvalidCastException, and a null clears
            // the field.
            set { Value = ( EdSession )value; }
        }

        public bool IsModified => _base.IsModified;

        /// <summary>
        /// Exposes the LookupField, so FieldCollection.ConcreteFields lists the underlying ID field
        /// in place of this wrapper.
        /// </summary>
        public IList<IField> WrappedFields => new IField[]
        {
            _base
        };
    }
}
