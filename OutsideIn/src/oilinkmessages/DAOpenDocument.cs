/*
 * Holds IoId, FiId and an IOType value as a protobuf message, and converts the message to and from
 * the binary wire format. Reading goes through Parser, which makes an empty instance and fills it
 * with MergeFrom(CodedInputStream). Writing goes through CalculateSize and WriteTo, which must
 * agree byte for byte. A field left at zero is never written, so a zero value and an absent field
 * read back the same. Tags the reader does not recognise are kept in _unknownFields and written
 * back after the known fields.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace oilinkmessages {

  public sealed class DAOpenDocument : pb::IMessage<DAOpenDocument>
      , global::System.IEquatable<DAOpenDocument>
  {
    /// <summary>
    /// Shared by every parse; its factory gives each parse a fresh empty instance, which
    /// MergeFrom(CodedInputStream) then fills.
    /// </summary>
    private static readonly pb::MessageParser<DAOpenDocument> _parser = new pb::MessageParser<DAOpenDocument>(() => new DAOpenDocument());
    /// <summary>
    /// Stays null until an unrecognised tag is read or merged in, which is why the hash, write and
    /// size code test it before use.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<DAOpenDocument> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Entry at index 6 of the message list in the shared file descriptor; the index has to match
      // this message's position in that list.
      get { return global::oilinkmessages.OILinkMessagesReflection.Descriptor.MessageTypes[6]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DAOpenDocument() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DAOpenDocument(DAOpenDocument other) : this() {
      // The three value fields are copied, and the unknown-field set is cloned rather than shared,
      // so later changes to one message's set do not show up in the other.
      ioId_ = other.ioId_;
      fiId_ = other.fiId_;
      ioType_ = other.ioType_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DAOpenDocument Clone() {
      return new DAOpenDocument(this);
    }

    /// <summary>Field number for the "ioId" field.</summary>
    public const int IoIdFieldNumber = 1;
    /// <summary>
    /// Wire field 1; zero also stands for "not set", since zero is never written or merged.
    /// </summary>
    private int ioId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int IoId {
      get { return ioId_; }
      set {
        ioId_ = value;
      }
    }

    /// <summary>Field number for the "fiId" field.</summary>
    public const int FiIdFieldNumber = 2;
    private int fiId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int FiId {
      get { return fiId_; }
      set {
        fiId_ = value;
      }
    }

    /// <summary>Field number for the "ioType" field.</summary>
    public const int IoTypeFieldNumber = 3;
    /// <summary>
    /// Any number read from the wire is cast into this enum, including numbers IOType has no name
    /// for; such values are kept and written back unchanged.
    /// </summary>
    private global::oilinkmessages.IOType ioType_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.IOType IoType {
      get { return ioType_; }
      set {
        ioType_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // An object of any other type becomes null through "as", so it compares unequal.
      return Equals(other as DAOpenDocument);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(DAOpenDocument other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // The value fields are compared first, then the unknown-field sets through object.Equals,
      // which treats two null sets as equal.
      if (IoId != other.IoId) return false;
      if (FiId != other.FiId) return false;
      if (IoType != other.IoType) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in each non-zero field, so zero fields add nothing; for example, IoId
      // 5 with the rest zero gives 1 ^ 5 = 4, because an int hashes to itself.
      int hash = 1;
      if (IoId != 0) hash ^= IoId.GetHashCode();
      if (FiId != 0) hash ^= FiId.GetHashCode();
      if (IoType != 0) hash ^= IoType.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Each tag byte is the field number shifted left three bits with wire type 0 (varint): 1<<3
      // = 8, 2<<3 = 16, 3<<3 = 24. Fields go out in number order, and zero values are skipped.
      if (IoId != 0) {
        output.WriteRawTag(8);
        output.WriteInt32(IoId);
      }
      if (FiId != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(FiId);
      }
      if (IoType != 0) {
        output.WriteRawTag(24);
        output.WriteEnum((int) IoType);
      }
      // Unknown fields are always written after the known ones, so their position in the original
      // input is not kept.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must total exactly what WriteTo emits: one tag byte plus the varint length for each
      // non-zero field. For IoId 300 that is 1 + 2 = 3 bytes; a negative int32 takes 1 + 10 = 11.
      int size = 0;
      if (IoId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(IoId);
      }
      if (FiId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(FiId);
      }
      if (IoType != 0) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) IoType);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(DAOpenDocument other) {
      // A null source is ignored rather than rejected.
      if (other == null) {
        return;
      }
      // Only non-zero values overwrite, so a merge can never reset a field back to zero.
      if (other.IoId != 0) {
        IoId = other.IoId;
      }
      if (other.FiId != 0) {
        FiId = other.FiId;
      }
      if (other.IoType != 0) {
        IoType = other.IoType;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or the current limit, which ends the loop; a
      // field that appears more than once keeps its last value.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Any tag not matched below is read into _unknownFields instead of being dropped,
            // including a known field number with an unexpected wire type, because the cases match
            // whole tags.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 8: {
            IoId = input.ReadInt32();
            break;
          }
          case 16: {
            FiId = input.ReadInt32();
            break;
          }
          case 24: {
            IoType = (global::oilinkmessages.IOType) input.ReadEnum();
            break;
          }
        }
      }
    }

  }

}
