/*
 * Gives IDocument typed getters for common CLR types. All of them route through GetFieldValue<T>,
 * which uses the Document conversion rules when the instance is a Document and a plain cast
 * otherwise. Value-type getters turn a default(T) result into false, 0 or the type's zero value.
 */
using System;

namespace VELMELIA.Communicator
{
    public static class DocumentExtensions
    {
        public static bool GetBoolean( this IDocument document, FieldId fieldId )
            => document.GetFieldValue<bool>( fieldId );

        public static byte GetByte( this IDocument document, FieldId fieldId )
            => document.GetFieldValue<byte>( fieldId );

        public static char GetChar( this IDocument document, FieldId fieldId )
            => document.GetFieldValue<char>( fieldId );

        public static DateTime GetDateTime( this IDocument document, FieldId fieldId )
            => document.GetFieldValue<DateTime>( fieldId );

        public static DateTimeOffset GetDateTimeOffset( this IDocument document, FieldId fieldId )
            => document.GetFieldValue<DateTimeOffset>( fieldId );

        public static decimal GetDecimal( this IDocument document, FieldId fieldId )
            => document.GetFieldValue<decimal>( fieldId );

        public static double GetDouble( this IDocument document, FieldId fieldId )
            => document.GetFieldValue<double>( fieldId );
        public static T? GetFieldValue<T>( this IDocument document, FieldId fieldId )
        {
            // For a Document, the type rules and string parsing of GetValue<T> apply, and its
            // exceptions reach the caller.
            if ( document is Document concrete )
            {
                return concrete.GetValue<T>( fieldId );
            }
            // Any other IDocument is read through its indexer and cast, and every failure, unknown
            // id or wrong type alike, becomes default(T). Example: a stored long read with
            // GetInt32 fails to unbox to int and returns 0.
            try
            {
                return ( T? )document[fieldId];
            }
            catch ( Exception )
            {
                return default;
            }
        }

        public static float GetFloat( this IDocument document, FieldId fieldId )
            => document.GetFieldValue<float>( fieldId );

        public static Guid GetGuid( this IDocument document, FieldId fieldId )
            => document.GetFieldValue<Guid>( fieldId );

        public static short GetInt16( this IDocument document, FieldId fieldId )
            => document.GetFieldValue<short>( fieldId );

        public static int GetInt32( this IDocument document, FieldId fieldId )
            => document.GetFieldValue<int>( fieldId );

        public static long GetInt64( this IDocument document, FieldId fieldId )
            => document.GetFieldValue<long>( fieldId );

        /// <summary>
        /// On a Document, a field whose type is not string throws, since no type rule maps other
        /// types to string; GetValueAsString formats those.
        /// </summary>
        public static string? GetString( this IDocument document, FieldId fieldId )
            => document.GetFieldValue<string>( fieldId );

        public static TimeSpan GetTimeSpan( this IDocument document, FieldId fieldId )
            => document.GetFieldValue<TimeSpan>( fieldId );

        public static ushort GetUint16( this IDocument document, FieldId fieldId )
            => document.GetFieldValue<ushort>( fieldId );

        public static uint GetUint32( this IDocument document, FieldId fieldId )
            => document.GetFieldValue<uint>( fieldId );

        public static ulong GetUint64( this IDocument document, FieldId fieldId )
            => document.GetFieldValue<ulong>( fieldId );
    }
}
