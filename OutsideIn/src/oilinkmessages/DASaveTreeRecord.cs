/*
 * Holds a seven-field message (a 64-bit Handle, a bool IsRandom and five 32-bit integers Record,
 * Flags, Data1, Data2 and IoId) and converts it to and from the protobuf binary wire format.
 * Parser creates blank instances that MergeFrom(CodedInputStream) fills tag by tag. WriteTo emits
 * the fields in number order, and CalculateSize must add up the same fields under the same
 * non-default conditions so that buffers sized from it fit the output exactly. Fields left at zero
 * or false are omitted from the wire, and unrecognised tags are preserved in _unknownFields and
 * written after the known fields.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace oilinkmessages {

  public sealed class DASaveTreeRecord : pb::IMessage<DASaveTreeRecord>
      , pb::IDeepCloneable<DASaveTreeRecord>
      , System.IEquatable<DASaveTreeRecord>
  {
    /// <summary>
    /// Null until unrecognised data is read or merged in; each use either checks for null or goes
    /// through an UnknownFieldSet static helper.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>Field number for the "handle" field.</summary>
    public const int HandleFieldNumber = 1;
    private long handle_;

    /// <summary>Field number for the "isRandom" field.</summary>
    public const int IsRandomFieldNumber = 2;
    /// <summary>
    /// Because false is the default, a false IsRandom is never written; a reader cannot tell an
    /// explicit false from an absent field.
    /// </summary>
    private bool isRandom_;

    /// <summary>Field number for the "record" field.</summary>
    public const int RecordFieldNumber = 3;
    private int record_;

    /// <summary>Field number for the "flags" field.</summary>
    public const int FlagsFieldNumber = 4;
    private int flags_;

    /// <summary>Field number for the "data1" field.</summary>
    public const int Data1FieldNumber = 5;
    private int data1_;

    /// <summary>Field number for the "data2" field.</summary>
    public const int Data2FieldNumber = 6;
    private int data2_;

    /// <summary>Field number for the "ioId" field.</summary>
    public const int IoIdFieldNumber = 7;
    private int ioId_;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<DASaveTreeRecord> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 13 is this message's slot in the shared descriptor's MessageTypes list, so the
      // schema's message order must stay fixed for this lookup to describe the right type.
      get { return global::oilinkmessages.OILinkMessagesReflection.Descriptor.MessageTypes[13]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DASaveTreeRecord() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DASaveTreeRecord(DASaveTreeRecord other) : this() {
      handle_ = other.handle_;
      isRandom_ = other.isRandom_;
      record_ = other.record_;
      flags_ = other.flags_;
      data1_ = other.data1_;
      data2_ = other.data2_;
      ioId_ = other.ioId_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DASaveTreeRecord Clone() {
      return new DASaveTreeRecord(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public long Handle {
      get { return handle_; }
      set {
        handle_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool IsRandom {
      get { return isRandom_; }
      set {
        isRandom_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int Record {
      get { return record_; }
      set {
        record_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int Flags {
      get { return flags_; }
      set {
        flags_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int Data1 {
      get { return data1_; }
      set {
        data1_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int Data2 {
      get { return data2_; }
      set {
        data2_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int IoId {
      get { return ioId_; }
      set {
        ioId_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as DASaveTreeRecord);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(DASaveTreeRecord other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Handle != other.Handle) return false;
      if (IsRandom != other.IsRandom) return false;
      if (Record != other.Record) return false;
      if (Flags != other.Flags) return false;
      if (Data1 != other.Data1) return false;
      if (Data2 != other.Data2) return false;
      if (IoId != other.IoId) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each non-default field. A true IsRandom contributes
      // bool's hash of true, and a message whose fields are all default with no unknown fields
      // hashes to 1.
      int hash = 1;
      if (Handle != 0L) hash ^= Handle.GetHashCode();
      if (IsRandom != false) hash ^= IsRandom.GetHashCode();
      if (Record != 0) hash ^= Record.GetHashCode();
      if (Flags != 0) hash ^= Flags.GetHashCode();
      if (Data1 != 0) hash ^= Data1.GetHashCode();
      if (Data2 != 0) hash ^= Data2.GetHashCode();
      if (IoId != 0) hash ^= IoId.GetHashCode();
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
      if (Handle != 0L) {
        output.WriteRawTag(8);
        output.WriteInt64(Handle);
      }
      if (IsRandom != false) {
        output.WriteRawTag(16);
        output.WriteBool(IsRandom);
      }
      if (Record != 0) {
        output.WriteRawTag(24);
        output.WriteInt32(Record);
      }
      if (Flags != 0) {
        output.WriteRawTag(32);
        output.WriteInt32(Flags);
      }
      if (Data1 != 0) {
        output.WriteRawTag(40);
        output.WriteInt32(Data1);
      }
      if (Data2 != 0) {
        output.WriteRawTag(48);
        output.WriteInt32(Data2);
      }
      if (IoId != 0) {
        output.WriteRawTag(56);
        output.WriteInt32(IoId);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (Handle != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Handle);
      }
      if (IsRandom != false) {
        size += 1 + 1;
      }
      if (Record != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Record);
      }
      if (Flags != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Flags);
      }
      if (Data1 != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Data1);
      }
      if (Data2 != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Data2);
      }
      if (IoId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(IoId);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(DASaveTreeRecord other) {
      if (other == null) {
        return;
      }
      if (other.Handle != 0L) {
        Handle = other.Handle;
      }
      if (other.IsRandom != false) {
        IsRandom = other.IsRandom;
      }
      if (other.Record != 0) {
        Record = other.Record;
      }
      if (other.Flags != 0) {
        Flags = other.Flags;
      }
      if (other.Data1 != 0) {
        Data1 = other.Data1;
      }
      if (other.Data2 != 0) {
        Data2 = other.Data2;
      }
      if (other.IoId != 0) {
        IoId = other.IoId;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // Stops when ReadTag returns 0. Later occurrences of a known tag overwrite earlier ones, and
      // tags not listed below go to the default branch and are stored as unknown so that WriteTo
      // can reproduce them.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 8: {
            Handle = input.ReadInt64();
            break;
          }
          case 16: {
            IsRandom = input.ReadBool();
            break;
          }
          case 24: {
            Record = input.ReadInt32();
            break;
          }
          case 32: {
            Flags = input.ReadInt32();
            break;
          }
          case 40: {
            Data1 = input.ReadInt32();
            break;
          }
          case 48: {
            Data2 = input.ReadInt32();
            break;
          }
          case 56: {
            IoId = input.ReadInt32();
            break;
          }
        }
      }
    }

    /// <summary>
    /// Shared parser whose factory supplies a blank record that MergeFrom(CodedInputStream) then
    /// fills.
    /// </summary>
    private static readonly pb::MessageParser<DASaveTreeRecord> _parser = new pb::MessageParser<DASaveTreeRecord>(() => new DASaveTreeRecord());
  }

}
