/*
 * Holds a four-field message (a string Name, a 32-bit FiId, and two 64-bit values CompressionType
 * and Flags) and converts it to and from the protobuf binary wire format. Parser creates empty
 * instances and fills them through MergeFrom(CodedInputStream), while WriteTo and CalculateSize
 * visit the same fields in the same order, so the reported size matches the bytes written. Fields
 * at their default value, an empty string or zero, are left off the wire. Any tag the reader does
 * not recognise is kept in _unknownFields and written back after the known fields, so unrecognised
 * data survives a read-modify-write cycle.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace oilinkmessages {

  public sealed class DAGetObjectInfoResponse : pb::IMessage<DAGetObjectInfoResponse>
      , pb::IDeepCloneable<DAGetObjectInfoResponse>
      , System.IEquatable<DAGetObjectInfoResponse>
  {
    /// <summary>
    /// Stays null until an unrecognised tag is read or merged in, so every member that uses it
    /// either checks for null or hands it to an UnknownFieldSet static helper.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>Field number for the "name" field.</summary>
    public const int NameFieldNumber = 1;
    /// <summary>
    /// Starts empty rather than null, and the Name setter refuses null, so GetHashCode, WriteTo,
    /// CalculateSize and MergeFrom read Name.Length with no null check.
    /// </summary>
    private string name_ = "";

    /// <summary>Field number for the "fiId" field.</summary>
    public const int FiIdFieldNumber = 2;
    private int fiId_;

    /// <summary>Field number for the "compressionType" field.</summary>
    public const int CompressionTypeFieldNumber = 3;
    private long compressionType_;

    /// <summary>Field number for the "flags" field.</summary>
    public const int FlagsFieldNumber = 4;
    private long flags_;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<DAGetObjectInfoResponse> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 11 selects this message's entry in the shared file descriptor's MessageTypes list,
      // which follows declaration order in the schema, so reflection and JSON output depend on
      // that order not shifting.
      get { return global::oilinkmessages.OILinkMessagesReflection.Descriptor.MessageTypes[11]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DAGetObjectInfoResponse() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DAGetObjectInfoResponse(DAGetObjectInfoResponse other) : this() {
      name_ = other.name_;
      fiId_ = other.fiId_;
      compressionType_ = other.compressionType_;
      flags_ = other.flags_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DAGetObjectInfoResponse Clone() {
      return new DAGetObjectInfoResponse(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string Name {
      get { return name_; }
      set {
        // CheckNotNull throws ArgumentNullException on null, which keeps name_ non-null; to clear
        // the field, assign an empty string.
        name_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int FiId {
      get { return fiId_; }
      set {
        fiId_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public long CompressionType {
      get { return compressionType_; }
      set {
        compressionType_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public long Flags {
      get { return flags_; }
      set {
        flags_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as DAGetObjectInfoResponse);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(DAGetObjectInfoResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Name != other.Name) return false;
      if (FiId != other.FiId) return false;
      if (CompressionType != other.CompressionType) return false;
      if (Flags != other.Flags) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      // Default-valued fields contribute nothing, so a message whose fields are all default and
      // that has no unknown fields hashes to exactly 1.
      int hash = 1;
      if (Name.Length != 0) hash ^= Name.GetHashCode();
      if (FiId != 0) hash ^= FiId.GetHashCode();
      if (CompressionType != 0L) hash ^= CompressionType.GetHashCode();
      if (Flags != 0L) hash ^= Flags.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      if (Name.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Name);
      }
      if (FiId != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(FiId);
      }
      if (CompressionType != 0L) {
        output.WriteRawTag(24);
        output.WriteInt64(CompressionType);
      }
      if (Flags != 0L) {
        output.WriteRawTag(32);
        output.WriteInt64(Flags);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (Name.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
      }
      if (FiId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(FiId);
      }
      if (CompressionType != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(CompressionType);
      }
      if (Flags != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Flags);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(DAGetObjectInfoResponse other) {
      if (other == null) {
        return;
      }
      if (other.Name.Length != 0) {
        Name = other.Name;
      }
      if (other.FiId != 0) {
        FiId = other.FiId;
      }
      if (other.CompressionType != 0L) {
        CompressionType = other.CompressionType;
      }
      if (other.Flags != 0L) {
        Flags = other.Flags;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // Loops until ReadTag returns 0 at the end of the input. A repeated known tag overwrites the
      // earlier value, so the last one wins. Any other tag, including a known field number with an
      // unexpected wire type, goes to the default branch and is kept as unknown.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            Name = input.ReadString();
            break;
          }
          case 16: {
            FiId = input.ReadInt32();
            break;
          }
          case 24: {
            CompressionType = input.ReadInt64();
            break;
          }
          case 32: {
            Flags = input.ReadInt64();
            break;
          }
        }
      }
    }

    private static readonly pb::MessageParser<DAGetObjectInfoResponse> _parser = new pb::MessageParser<DAGetObjectInfoResponse>(() => new DAGetObjectInfoResponse());
  }

}
