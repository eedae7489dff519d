/*
 * Pairs a field id with the CLR type Document uses to check and convert values.
 */
using System;

namespace VELMELIA.Communicator
{
    public readonly struct FieldDefinition
    {
        public FieldDefinition( FieldId fieldId, Type type )
        {
            FieldId = fieldId;
            Type = type;
        }
        public FieldId FieldId { get; }
        public Type Type { get; }
    }
}
