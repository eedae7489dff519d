// Part of the stand-in for Independentsoft.Msg (paid, not served): the MAPI property store behind
// Message, Attachment and Recipient. Tagged properties are kept by property id, named properties
// (Outlook's contact, appointment, task and journal fields) by property set and id or name; the
// .msg reader and writer (MsgFormat.cs) fill and write these.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Independentsoft.Msg
{
    internal struct NamedKey : IEquatable<NamedKey>
    {
        public NamedKey(Guid set, uint id)
        {
            Set = set;
            Id = id;
            Name = null;
        }

        public NamedKey(Guid set, string name)
        {
            Set = set;
            Id = 0;
            Name = name;
        }

        public Guid Set { get; }
        public uint Id { get; }
        public string Name { get; }

        public bool Equals(NamedKey other) => Set == other.Set && Id == other.Id && string.Equals(Name, other.Name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is NamedKey k && Equals(k);
        public override int GetHashCode() => Set.GetHashCode() ^ (int)Id ^ (Name?.GetHashCode() ?? 0);
    }

    internal class PropertyValue
    {
        public PropertyValue(ushort type, object value)
        {
            Type = type;
            Value = value;
        }

        /// <summary>The MAPI property type (PT_LONG 0x0003, PT_UNICODE 0x001F, ...).</summary>
        public ushort Type { get; }
        public object Value { get; }
    }

    internal static class PropertySets
    {
        public static readonly Guid Mapi = new Guid("00020328-0000-0000-C000-000000000046");
        public static readonly Guid PublicStrings = new Guid("00020329-0000-0000-C000-000000000046");
        public static readonly Guid Common = new Guid("00062008-0000-0000-C000-000000000046");
        public static readonly Guid Address = new Guid("00062004-0000-0000-C000-000000000046");
        public static readonly Guid Appointment = new Guid("00062002-0000-0000-C000-000000000046");
        public static readonly Guid Task = new Guid("00062003-0000-0000-C000-000000000046");
        public static readonly Guid Log = new Guid("0006200A-0000-0000-C000-000000000046");
    }

    internal static class PropertyTypes
    {
        public const ushort Short = 0x0002, Long = 0x0003, Float = 0x0004, Double = 0x0005, Currency = 0x0006,
            AppTime = 0x0007, Error = 0x000A, Boolean = 0x000B, Object = 0x000D, Long64 = 0x0014, String8 = 0x001E,
            Unicode = 0x001F, SysTime = 0x0040, Clsid = 0x0048, Binary = 0x0102, MultiString8 = 0x101E,
            MultiUnicode = 0x101F, MultiBinary = 0x1102;

        public static bool IsFixed(ushort type) =>
            type == Short || type == Long || type == Float || type == Double || type == Currency || type == AppTime ||
            type == Error || type == Boolean || type == Long64 || type == SysTime;
    }

    /// <summary>The properties of one MAPI object, with typed access by id.</summary>
    public class PropertyBag
    {
        internal Dictionary<ushort, PropertyValue> Tagged { get; } = new Dictionary<ushort, PropertyValue>();
        internal Dictionary<NamedKey, PropertyValue> Named { get; } = new Dictionary<NamedKey, PropertyValue>();

        internal object Get(ushort id) => Tagged.TryGetValue(id, out var v) ? v.Value : null;
        internal object Get(NamedKey key) => Named.TryGetValue(key, out var v) ? v.Value : null;

        internal void Set(ushort id, ushort type, object value)
        {
            if (value == null) Tagged.Remove(id);
            else Tagged[id] = new PropertyValue(type, value);
        }

        internal void Set(NamedKey key, ushort type, object value)
        {
            if (value == null) Named.Remove(key);
            else Named[key] = new PropertyValue(type, value);
        }

        internal string GetString(ushort id) => AsString(Get(id));
        internal string GetString(NamedKey key) => AsString(Get(key));
        internal void SetString(ushort id, string value) => Set(id, PropertyTypes.Unicode, value);
        internal void SetString(NamedKey key, string value) => Set(key, PropertyTypes.Unicode, value);

        internal int GetInt(ushort id) => AsInt(Get(id));
        internal int GetInt(NamedKey key) => AsInt(Get(key));
        internal void SetInt(ushort id, int value) => Set(id, PropertyTypes.Long, value);
        internal void SetInt(NamedKey key, int value) => Set(key, PropertyTypes.Long, value);

        internal bool GetBool(ushort id) => AsBool(Get(id));
        internal bool GetBool(NamedKey key) => AsBool(Get(key));
        internal void SetBool(ushort id, bool value) => Set(id, PropertyTypes.Boolean, value);
        internal void SetBool(NamedKey key, bool value) => Set(key, PropertyTypes.Boolean, value);

        internal double GetDouble(NamedKey key) => Get(key) is double d ? d : Get(key) is float f ? f : AsInt(Get(key));
        internal void SetDouble(NamedKey key, double value) => Set(key, PropertyTypes.Double, value);

        /// <summary>A time property (UTC), or DateTime.MinValue when it is absent.</summary>
        internal DateTime GetTime(ushort id) => Get(id) is DateTime t ? t : DateTime.MinValue;
        internal DateTime GetTime(NamedKey key) => Get(key) is DateTime t ? t : DateTime.MinValue;
        internal void SetTime(ushort id, DateTime value) => Set(id, PropertyTypes.SysTime, value == DateTime.MinValue ? (object)null : value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value);
        internal void SetTime(NamedKey key, DateTime value) => Set(key, PropertyTypes.SysTime, value == DateTime.MinValue ? (object)null : value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value);

        internal byte[] GetBinary(ushort id) => Get(id) as byte[];
        internal void SetBinary(ushort id, byte[] value) => Set(id, PropertyTypes.Binary, value);

        internal IList<string> GetStrings(NamedKey key) => Get(key) is string[] a ? a.ToList() : Get(key) is string s ? new List<string> { s } : new List<string>();
        internal void SetStrings(NamedKey key, IList<string> value) => Set(key, PropertyTypes.MultiUnicode, value == null || value.Count == 0 ? null : value.ToArray());

        private static string AsString(object value) => value as string;

        private static int AsInt(object value)
        {
            switch (value)
            {
                case int i: return i;
                case short s: return s;
                case long l: return (int)l;
                case bool b: return b ? 1 : 0;
                default: return 0;
            }
        }

        private static bool AsBool(object value) => value is bool b ? b : AsInt(value) != 0;
    }
}
