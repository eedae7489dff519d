/*
 * Carries IoId and FIFlags as a protobuf message and converts it to and from the binary wire
 * format. Parser makes an empty instance and fills it through MergeFrom(CodedInputStream).
 * CalculateSize and WriteTo must produce matching byte counts. A field left at zero is omitted on
 * write and ignored on merge, so zero cannot be told apart from "absent". Unrecognised tags are
 * kept in _unknownFields and re-emitted after the known fields.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace oilinkmessages {

  public sealed class FIGetFileId : pb::IMessage<FIGetFileId>
      , global::System.IEquatable<FIGetFileId>
  {
    /// <summary>
    /// Reused for every parse; each parse starts from the fresh empty instance its factory returns.
    /// </summary>
    private static readonly pb::MessageParser<FIGetFileId> _parser = new pb::MessageParser<FIGetFileId>(() => new FIGetFileId());
    /// <summary>
    /// Null until an unrecognised tag arrives, so the hash, write and size code test it before use.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<FIGetFileId> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Position 7 in the shared descriptor's message list; it must match where this message sits
      // in that list.
      get { return global::oilinkmessages.OILinkMessagesReflection.Descriptor.MessageTypes[7]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public FIGetFileId() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public FIGetFileId(FIGetFileId other) : this() {
      ioId_ = other.ioId_;
      // FIFlags is copied as a plain int. The unknown-field set is cloned so the copy does not
      // share it with the source.
      fIFlags_ = other.fIFlags_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public FIGetFileId Clone() {
      return new FIGetFileId(this);
    }

    /// <summary>Field number for the "ioId" field.</summary>
    public const int IoIdFieldNumber = 1;
    private int ioId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int IoId {
      get { return ioId_; }
      set {
        ioId_ = value;
      }
    }

    /// <summary>Field number for the "FIFlags" field.</summary>
    public const int FIFlagsFieldNumber = 2;
    /// <summary>
    /// Wire field 2, held as a plain int with no check on which values are allowed.
    /// </summary>
    private int fIFlags_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int FIFlags {
      get { return fIFlags_; }
      set {
        fIFlags_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // A non-FIGetFileId argument turns into null through "as" and so compares unequal.
      return Equals(other as FIGetFileId);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(FIGetFileId other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Unknown-field sets are compared last; two null sets count as equal.
      if (IoId != other.IoId) return false;
      if (FIFlags != other.FIFlags) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // XOR of the non-zero fields onto a seed of 1; for example, IoId 2 and FIFlags 3 give 1 ^ 2
      // ^ 3 = 0, since an int hashes to its own value.
      int hash = 1;
      if (IoId != 0) hash ^= IoId.GetHashCode();
      if (FIFlags != 0) hash ^= FIFlags.GetHashCode();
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
      // Tag 8 is field 1 and tag 16 is field 2, both as varints (field number shifted left three
      // bits, wire type 0); zero values are left out entirely.
      if (IoId != 0) {
        output.WriteRawTag(8);
        output.WriteInt32(IoId);
      }
      if (FIFlags != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(FIFlags);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      // Mirrors WriteTo: one tag byte plus the varint size. FIFlags 200 needs two varint bytes, so
      // it adds 3; any negative value adds 1 + 10 = 11.
      if (IoId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(IoId);
      }
      if (FIFlags != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(FIFlags);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(FIGetFileId other) {
      if (other == null) {
        return;
      }
      // Zero in the source means "not set", so it never overwrites a value already held here.
      if (other.IoId != 0) {
        IoId = other.IoId;
      }
      if (other.FIFlags != 0) {
        FIFlags = other.FIFlags;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // The loop runs until ReadTag yields 0 at the end of the input; a repeated field keeps its
      // last value.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Whole-tag matching sends any unlisted tag here, including field 1 or 2 with another
            // wire type, so those bytes are kept rather than lost.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 8: {
            IoId = input.ReadInt32();
            break;
          }
          case 16: {
            FIFlags = input.ReadInt32();
            break;
          }
        }
      }
    }

  }

}
