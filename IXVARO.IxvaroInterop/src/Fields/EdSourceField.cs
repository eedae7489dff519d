/*
 * Maps a lookup ID to an EdSource object. Reads resolve the stored ID through EdSourceManager, and
 * writes store the source's Id in the wrapped LookupField, which also keeps the change flag.
 */
using System;
using System.Collections.Generic;
using IXVARO.IxvaroInterop.EdSources;

namespace IXVARO.IxvaroInterop.Fields
{
	internal class EdSourceField : IField<EdSource>, ICompositeField
    {
        private readonly EdSourceManager _manager;
        private readonly LookupField _base;

        /// <summary>
        /// The manager is checked before the base field, so when both are null the error names the
        /// manager.
        /// </summary>
        public EdSourceField( LookupField @base, EdSourceManager manager )
        {
            if ( manager == null )
                throw new ArgumentNullException(nameof(manager));
            if ( @base == null )
                throw new ArgumentNullException(nameof(@base));
                
            _manager = manager;
            _base = @base;
        }

        public string Name => @"EdSource";

        public EdSource Value
        {
            // A null ID gives null without calling the manager. Otherwise each read looks up the
            // source again.
            get { return _base.Value == null ? null : _manager.Get( _base.Value.Value ); }
            set
            {
                // Setting null clears the ID, and any non-null source stores only its Id.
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
            // The cast accepts null or EdSource and throws InvalidCastException for any other
            // type.
            set { Value = ( EdSource )value; }
        }

        public bool IsModified => _base.IsModified;

        /// <summary>
        /// A fresh one-element array is built on each access, holding only the LookupField.
        /// </summary>
        public IList<IField> WrappedFields => new IField[]
        {
            _base
        };
    }
}
